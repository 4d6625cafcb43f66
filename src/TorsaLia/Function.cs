/*
 * Holds a compiled function: bytecode, typed constant pools, nested functions and local counts.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia
{
    /// <summary>
    /// Stores values in one array for each type, so that bytecode can find each value by its type
    /// and index.
    /// </summary>
    public class ValueSet
    {
        public bool[] b;
        public int[] i;
        public float[] f;
        public string[] s;
        public Dictionary <string, object>[] o;
        public List <object>[] a;
        public object[] v;

        public ValueSet () { }

        /// <summary>
        /// sizes lists the counts in the order b, i, f, s, o, a, v; a null array or a count of zero
        /// leaves that array null.
        /// </summary>
        public ValueSet ( int[] sizes ) {
            if(sizes == null )
                return;

            if( sizes[0] > 0 ) b = new bool[sizes[0]];
            if( sizes[1] > 0 ) i = new int[sizes[1]];
            if( sizes[2] > 0 ) f = new float[sizes[2]];
            if( sizes[3] > 0 ) s = new string[sizes[3]];
            if( sizes[4] > 0 ) o = new Dictionary <string, object>[sizes[4]];
            if( sizes[5] > 0 ) a = new List <object>[sizes[5]];
            if( sizes[6] > 0 ) v = new object[sizes[6]];
        }
    }

    public class Function
    {
        public string name;
        public ValueType resultType;
        public ValueType[] arguments;
        public Action <Function, VM> execute;
        public Function[] functions;
        public ValueSet consts;
        public byte [] op;
        public int [] localCounts;

        /// <summary>
        /// Each call builds a new VM, so no stack or local state is kept between calls; the result
        /// is popped and converted according to resultType.
        /// </summary>
        public T Eval <T>() {
            var vm = new VM( localCounts );
            vm.Execute( op, consts, functions );
            return vm.StackPopAs <T>( resultType );
        }

        /// <summary>
        /// Runs the function only for its side effects, popping and discarding the typed result.
        /// </summary>
        public void Eval() {
            var vm = new VM( localCounts );
            vm.Execute( op, consts, functions );
            vm.StackPop( resultType );
        }
    }
}
