namespace GeneralItems.Enums
{
    /// <summary>
    /// What an Operand's value stands for. Spellings of one kind share one value.
    /// </summary>
    public enum OperandType
    {
        /// <summary>MyValue is the position of an input waveform.</summary>
        INPUT_WAVEFORM = 0,
        INPUT = INPUT_WAVEFORM,
        Input = INPUT_WAVEFORM,
        Terminal = INPUT_WAVEFORM,

        /// <summary>MyValue is the constant itself.</summary>
        CONSTANT = 1,
        MyValue = CONSTANT,

        /// <summary>MyValue is a result index: 0 the final output, k &gt; 0 intermediate slot k - 1.</summary>
        INTERMEDIATE_RESULT = 2,
        COMPUTED = INTERMEDIATE_RESULT,
        IOperation = INTERMEDIATE_RESULT,
        MyResult = INTERMEDIATE_RESULT
    }
}
