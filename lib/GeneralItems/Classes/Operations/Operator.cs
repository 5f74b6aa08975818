using System;
using GeneralItems.Enums;

namespace GeneralItems.Classes.Operations
{
    /// <summary>
    /// One step of an operation chain: MyOperationType applied to MyOperand1 (and MyOperand2 for
    /// two-operand kinds; null otherwise), written to result index ResultIndex.
    /// </summary>
    [Serializable]
    public class Operator
    {
        public Operand MyOperand1 { get; set; }

        public Operand MyOperand2 { get; set; }

        public OperationTypes MyOperationType { get; set; }

        public int ResultIndex { get; set; }

        /// <summary>
        /// Copies source into this operator, operands included. False when there is no source.
        /// </summary>
        public bool DeSerialize(Operator source)
        {
            if (source == null)
                return false;
            MyOperationType = source.MyOperationType;
            ResultIndex = source.ResultIndex;
            MyOperand1 = Copy(source.MyOperand1);
            MyOperand2 = Copy(source.MyOperand2);
            return true;
        }

        private static Operand Copy(Operand source)
        {
            if (source == null)
                return null;
            return new Operand() { MyType = source.MyType, MyValue = source.MyValue };
        }
    }
}
