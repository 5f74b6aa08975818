namespace GeneralItems.Enums
{
    /// <summary>
    /// Kinds of operation an Operator applies. The programs spell several kinds in more than one
    /// way (ADD, Add, Addition ...); the spellings of one kind share one value, so an operator
    /// built under one spelling is recognised under every other.
    /// </summary>
    public enum OperationTypes
    {
        ADD = 0,
        Add = ADD,
        Addition = ADD,

        SUBTRACT = 1,
        Subtract = SUBTRACT,
        Subtraction = SUBTRACT,

        MULTIPLY = 2,
        Multiply = MULTIPLY,
        Multiplication = MULTIPLY,

        DIVIDE = 3,
        Divide = DIVIDE,
        Division = DIVIDE,

        POWER = 4,
        Power = POWER,
        Exponent = POWER,

        ABS = 5,
        ABSOLUTE = ABS,
        Abs = ABS,

        COS = 6,
        Cos = COS,

        CUBE = 7,
        Cube = CUBE,

        /// <summary>Negation: x becomes -x.</summary>
        INVERT = 8,
        Invert = INVERT,
        NEGATIVE = INVERT,

        LOG10 = 9,
        Log10 = LOG10,

        LN = 10,
        LogE = LN,

        SIN = 11,
        Sin = SIN,

        SQUARE = 12,
        SQUARED = SQUARE,
        Square = SQUARE,
        Sqr = SQUARE,

        SQUAREROOT = 13,
        SQRT = SQUAREROOT,
        SquareRoot = SQUAREROOT,
        Sqrt = SQUAREROOT,

        TAN = 14,
        Tan = TAN,

        EqualTo = 15,
        Modulus = 16,
        String = 17
    }
}
