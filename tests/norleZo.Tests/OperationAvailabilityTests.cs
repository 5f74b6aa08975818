using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using norleZo.Operations;
using SharedOnlineAndViewer.Helpers;
using Xunit;

namespace norleZo.Tests
{
    /// <summary>
    /// Opening a file checks the saved operation history against the file's inputs: an entry can
    /// be applied again only when every input it names is in the file, by device, serial number
    /// and channel, whatever objects the identifiers are.
    /// </summary>
    [Collection("Static operation prerequisites")]
    public class OperationAvailabilityTests
    {
        public OperationAvailabilityTests()
        {
            // See OperationRestoreTests: the permitted functions are filled on a bare manager.
            var manager = (OperationsManager)FormatterServices.GetUninitializedObject(typeof(OperationsManager));
            manager.InitializeOperationPrerequisites();
        }

        private static InputIdentifier Id(string serial, int channel)
        {
            return new InputIdentifier { MyName = "Volt A", MySNo = serial, MyChannelIndex = channel };
        }

        /// <summary>
        /// A history of one entry "ABS(Volt A)" on serial SN1, channel 0, saved and loaded the way
        /// the settings file keeps it.
        /// </summary>
        private static AllHistoryOperationsViewModel RestoredHistory()
        {
            var entry = new HistoryOperationViewModel();
            entry.MyOperationsCollection.Add(new GeneralItems.Classes.Operations.Operator
            {
                MyOperand1 = new GeneralItems.Classes.Operations.Operand { MyType = GeneralItems.Enums.OperandType.Input, MyValue = 0 },
                MyOperationType = GeneralItems.Enums.OperationTypes.Abs,
            });
            typeof(HistoryOperationViewModel).GetField("resolvedExpression", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(entry, "<O1>(<I0>)");
            entry.Inputs.Add(new HistoryOperationInputMapping { InputName = "Volt A", DesignatedInputIdentifier = Id("SN1", 0) });
            var saved = new AllHistoryOperationsViewModel();
            saved.History.Add(entry);

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, saved);
                stream.Position = 0;
                var restored = new AllHistoryOperationsViewModel();
                restored.DeSerialize((AllHistoryOperationsViewModel)formatter.Deserialize(stream));
                return restored;
            }
        }

        [Fact]
        public void AnEntryBecomesUsableOnlyWhenTheFileHasItsInputs()
        {
            var history = RestoredHistory();
            Assert.Single(history.History);
            Assert.False(history.History[0].CanBeUsed);

            history.ComputeAvailability(new List<InputIdentifier> { Id("SN2", 0), Id("SN1", 1) });
            Assert.False(history.History[0].CanBeUsed);

            history.ComputeAvailability(new List<InputIdentifier> { Id("SN2", 0), Id("SN1", 0) });
            Assert.True(history.History[0].CanBeUsed);
        }
    }
}
