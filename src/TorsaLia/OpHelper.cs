/*
 * Helpers that compute typed opcodes and sort opcodes into groups by range or by membership.
 */
namespace TorsaLia
{
    public static class OpHelper
    {
        public static Op Op4Type ( Op baseOp, ValueType type ) {
            // The typed variants of an op follow each other, so type 1 maps to baseOp and type 3
            // maps to baseOp + 2.
            return ( Op )( ( int )baseOp + ( ( int )type - 1 ) );
        }

        public static bool IsConstOp( Op op ) {
            // Includes every op from B_CONST through S_CONST.
            return op >= Op.B_CONST && !( op > Op.S_CONST );
        }

        public static bool IsArgOp( Op op ) {
            return ( op >= Op.B_GET && op <= Op.V_SET )
                || op == Op.I_U8
                || op == Op.ELSE
                || op == Op.CONTINUE
                || op == Op.IF
                || op == Op.CALL
                || op == Op.O_NEW
                || op == Op.A_NEW;
        }

        public static bool IsArg2Op( Op op ) {
            return op == Op.LONG_IF
                || op == Op.LONG_JUMP;
        }
    }
}
