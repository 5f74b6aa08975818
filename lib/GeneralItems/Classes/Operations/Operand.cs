using System;
using GeneralItems.Enums;

namespace GeneralItems.Classes.Operations
{
    /// <summary>
    /// One side of an Operator: an input position, a constant or a result index, as MyType says.
    /// </summary>
    [Serializable]
    public class Operand
    {
        public OperandType MyType { get; set; }

        public double MyValue { get; set; }
    }
}
