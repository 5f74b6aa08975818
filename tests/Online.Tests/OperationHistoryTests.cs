using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using GeneralItems.Classes.Operations;
using Online.ApplicationWide;
using Online.Operations;
using Xunit;
using Solver = EquationSolver.EquationSolver;

namespace Online.Tests
{
    /// <summary>
    /// A new operation is solved as OperationsManager does it, kept in history, and restored from
    /// the saved settings through HistoryOperationViewModel.DeSerialize.
    /// </summary>
    public class OperationHistoryTests
    {
        public OperationHistoryTests()
        {
            // The permitted lists are filled by OperationsManager at start; its constructor needs
            // the running application, so the method is run on a bare instance.
            ((OperationsManager)FormatterServices.GetUninitializedObject(typeof(OperationsManager))).InitializeOperationPrerequisites();
        }

        /// <summary>
        /// The history item the constructor builds: the solved steps, the resolved expression and
        /// one mapping per input used, in the order of the input list.
        /// </summary>
        private static HistoryOperationViewModel Saved(string expression, List<string> inputNames, List<string> shownNames)
        {
            List<Operator> steps = new List<Operator>();
            bool[] dependencies = new bool[0];
            string message = null;
            Assert.True(Solver.Solve(ref expression, ref steps, AppConstants.MyPermittedFuncs, AppConstants.MyPermittedSymbols, inputNames, ref dependencies, ref message), message);

            HistoryOperationViewModel saved = new HistoryOperationViewModel();
            for (int i = 0; i < inputNames.Count; i++)
                if (dependencies[i])
                    saved.Inputs.Add(new HistoryOperationInputMapping() { InputName = shownNames[i] });
            foreach (Operator step in steps)
                saved.MyOperationsCollection.Add(step);
            typeof(HistoryOperationViewModel).GetField("resolvedExpression", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(saved, expression);
            return saved;
        }

        [Fact]
        public void SolvedOperationIsRestoredValidWithItsInputsNamed()
        {
            HistoryOperationViewModel saved = Saved("sqrt(ch1*ch1 + invert(CH3)) - 2^Ch3", new List<string>() { "CH1", "CH2", "CH3" }, new List<string>() { "CH 1", "CH 2", "CH 3" });

            HistoryOperationViewModel restored = new HistoryOperationViewModel();
            Assert.True(restored.DeSerialize(saved));
            Assert.Equal("SQRT(CH 1*CH 1+-(CH 3))-2^CH 3", restored.InputsResolvedExpression);
            Assert.Equal(2, restored.Inputs.Count);
        }

        [Fact]
        public void OperationUsingAFunctionOfAConstantIsRestoredValid()
        {
            HistoryOperationViewModel saved = Saved("CH1*SQRT(2)", new List<string>() { "CH1" }, new List<string>() { "CH 1" });

            HistoryOperationViewModel restored = new HistoryOperationViewModel();
            Assert.True(restored.DeSerialize(saved));
            Assert.Equal("CH 1*SQRT(2)", restored.InputsResolvedExpression);
            // The input is still multiplied by the root worked out.
            Assert.Equal(System.Math.Sqrt(2), restored.MyOperationsCollection[restored.MyOperationsCollection.Count - 1].MyOperand2.MyValue, 12);
        }

        [Fact]
        public void RestoredOperationReadingAnUnmappedInputIsRefused()
        {
            HistoryOperationViewModel saved = Saved("CH1+CH2", new List<string>() { "CH1", "CH2" }, new List<string>() { "CH1", "CH2" });
            saved.Inputs.RemoveAt(1);

            Assert.False(new HistoryOperationViewModel().DeSerialize(saved));
        }
    }
}
