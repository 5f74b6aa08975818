using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using norleZo.Operations;
using Xunit;

namespace norleZo.Tests
{
    /// <summary>
    /// User-defined operations saved in a file's trailer are restored by DeSerialize, which keeps an
    /// entry only if its expression still validates against its operators and inputs.
    /// </summary>
    [Collection("Static operation prerequisites")]
    public class OperationRestoreTests
    {
        public OperationRestoreTests()
        {
            // The permitted function list is filled by OperationsManager at start; its constructor
            // needs the running application, so the method is run on a bare instance.
            var manager = (OperationsManager)FormatterServices.GetUninitializedObject(typeof(OperationsManager));
            manager.InitializeOperationPrerequisites();
        }

        private static HistoryOperationViewModel Saved(string expression, int secondInput)
        {
            var ops = new List<Operator>
            {
                new Operator { MyOperand1 = new Operand { MyType = OperandType.Input, MyValue = 0 }, MyOperationType = OperationTypes.Abs },
                new Operator
                {
                    MyOperand1 = new Operand { MyType = OperandType.IOperation, MyValue = 0 },
                    MyOperand2 = new Operand { MyType = OperandType.Input, MyValue = secondInput },
                    MyOperationType = OperationTypes.Add,
                },
            };
            // The constructors that set the expression take the viewer's Input, which holds WPF
            // types, so the saved expression is put in its private field.
            var saved = new HistoryOperationViewModel();
            foreach (var op in ops) saved.MyOperationsCollection.Add(op);
            typeof(HistoryOperationViewModel).GetField("resolvedExpression", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(saved, expression);
            saved.Inputs.Add(new HistoryOperationInputMapping { InputName = "Volt A" });
            saved.Inputs.Add(new HistoryOperationInputMapping { InputName = "Curr B" });
            return saved;
        }

        [Fact]
        public void RestoresAValidOperationWithItsInputNames()
        {
            var restored = new HistoryOperationViewModel();

            Assert.True(restored.DeSerialize(Saved("<O1>(<I0>)+<I1>", 1)));
            Assert.Equal("ABS(Volt A)+Curr B", restored.InputsResolvedExpression);
            Assert.Equal(2, restored.MyOperationsCollection.Count);
        }

        [Fact]
        public void RefusesAnOperationItsOperatorsOrInputsNoLongerMatch()
        {
            // SIN is not among the operators used.
            Assert.False(new HistoryOperationViewModel().DeSerialize(Saved("<O0>(<I0>)+<I1>", 1)));
            // The second operand names a third input that was never mapped.
            Assert.False(new HistoryOperationViewModel().DeSerialize(Saved("<O1>(<I0>)+<I1>", 2)));
        }
    }
}
