namespace TorsaLia
{
    // The type of a value; NONE is a function that returns nothing. The rest follow ValueSet's arrays.
    public enum ValueType
    {
        NONE, BOOL, INT, FLOAT, STRING, OBJECT, ARRAY, VAR
    }

    public enum Op : byte
    {
        // Typed constants in ValueType order; the byte after is the index into the consts of that type.
        B_CONST = 1, I_CONST, F_CONST, S_CONST,
        // The byte after is the value.
        I_U8,
        // Offsets count from the byte after the instruction; LONG_ ones take two bytes, low first.
        IF, ELSE, CONTINUE, LONG_IF, LONG_JUMP,
        // The byte after is the index into the Function's functions.
        CALL,
        // The byte after is the number of values popped into the new object (key/value pairs) or array.
        O_NEW, A_NEW,
        // Typed locals in ValueType order: push local N, then pop into local N.
        B_GET = 44, I_GET, F_GET, S_GET, O_GET, A_GET, V_GET,
        B_SET, I_SET, F_SET, S_SET, O_SET, A_SET, V_SET
    }
}
