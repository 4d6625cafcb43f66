/*
 * Runs bytecode on one stack of boxed values, with typed locals held in a ValueSet. Execute reads
 * each opcode and its one- or two-byte argument as OpHelper decides. It then pushes constants,
 * numbers or locals, stores locals, builds lists or string-keyed dictionaries, branches by moving
 * pc, or calls a Function. A Function with an execute delegate runs on this VM; any other gets a
 * new VM whose locals are filled from the stack, and its result is pushed back.
 */
using System;
using System.Collections.Generic;

namespace TorsaLia
{
    public class VM
    {
        private Stack <object> stack = new Stack <object>();
        private ValueSet locals;

        public VM ( int[] localCounts ) {
            locals = new ValueSet( localCounts );
        }

        // The array of a ValueSet for a type, counted from BOOL at 0.
        private static Array Values ( ValueSet set, int type ) {
            // ValueType starts at NONE, so callers subtract one: BOOL, which is 1 there, is index
            // 0 here.
            return new Array[] { set.b, set.i, set.f, set.s, set.o, set.a, set.v }[type];
        }

        public void StackPush ( object value ) {
            stack.Push( value );
        }

        public object StackPop ( ValueType type ) {
            return type == ValueType.NONE ? null : stack.Pop();
        }

        public T StackPopAs <T>( ValueType type ) {
            return ( T )StackPop( type );
        }

        private List <object> PopValues ( int count ) {
            var values = new List <object>();
            // Inserting at the front restores push order: pushes of 1, 2, 3 give [1, 2, 3].
            for( int k=0; k<count; k++ ) values.Insert( 0, stack.Pop() );
            return values;
        }

        public void Execute ( byte[] op, ValueSet consts, Function[] functions ) {
            for( int pc=0; pc<op.Length; )
            {
                Op o = ( Op )op[pc++];
                int arg = 0;
                if( OpHelper.IsArgOp( o ) || OpHelper.IsConstOp( o ) )
                    arg = op[pc++];
                else if( OpHelper.IsArg2Op( o ) )
                {
                    // Low byte first: 0x10 then 0x02 give 528.
                    arg = op[pc] | op[pc+1] << 8;
                    pc += 2;
                }

                switch( o )
                {
                case Op.I_U8: stack.Push( arg ); break;
                // Offsets count from the pc after the argument; a false condition skips arg bytes.
                case Op.IF: case Op.LONG_IF: if( !( bool )stack.Pop() ) pc += arg; break;
                case Op.ELSE: case Op.LONG_JUMP: pc += arg; break;
                case Op.CONTINUE: pc -= arg; break;
                case Op.CALL: Call( functions[arg] ); break;
                case Op.A_NEW: stack.Push( PopValues( arg ) ); break;
                case Op.O_NEW:
                    var pairs = PopValues( arg );
                    var obj = new Dictionary <string, object>();
                    for( int k=0; k<pairs.Count; k+=2 ) obj[( string )pairs[k]] = pairs[k+1];
                    stack.Push( obj );
                    break;
                default:
                    // Other opcodes index by their offset from the first opcode of their run:
                    // F_GET 46 minus B_GET 44 gives 2, which selects set.f.
                    if( OpHelper.IsConstOp( o ) )
                        stack.Push( Values( consts, o - Op.B_CONST ).GetValue( arg ) );
                    else if( o < Op.B_SET )
                        stack.Push( Values( locals, o - Op.B_GET ).GetValue( arg ) );
                    else
                        Values( locals, o - Op.B_SET ).SetValue( stack.Pop(), arg );
                    break;
                }
            }
        }

        private void Call ( Function f ) {
            if( f.execute != null )
            {
                f.execute( f, this );
                return;
            }
            // Arguments fill the callee's first locals of each type; the last argument is on top.
            var vm = new VM( f.localCounts );
            for( int k=f.arguments.Length-1; k>=0; k-- )
            {
                // The slot is the count of earlier arguments of the same type, so (INT, FLOAT,
                // INT) fill i[0], f[0] and i[1]; the last argument is popped first.
                int index = Array.FindAll( f.arguments[..k], t => t == f.arguments[k] ).Length;
                Values( vm.locals, ( int )f.arguments[k] - 1 ).SetValue( stack.Pop(), index );
            }
            vm.Execute( f.op, f.consts, f.functions );
            if( f.resultType != ValueType.NONE )
                stack.Push( vm.StackPop( f.resultType ) );
        }
    }
}
