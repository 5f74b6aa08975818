/*
 * Checks two GeneralItems helpers through their visible effects. A RangeInt keeps its editable min
 * and max inside its limits and stops them from crossing, and the test counts its MinMaxChanged
 * events. The static ErrorFileStream log must write to the file it opened and must ignore writes
 * made after it is closed.
 */
using System;
using System.IO;
using GeneralItems.Classes;
using Xunit;

namespace GeneralItems.Tests
{
    public class RangeAndLogTests
    {
        [Fact]
        public void RangeBoundsStayInsideTheLimitsAndNeverCross()
        {
            var range = new RangeInt(1, 50);
            int changes = 0;
            range.MinMaxChanged += (s, e) => changes++;

            range.MyMin = 10;
            // Setting max below the current min of 10 is expected to lift max to 10, so the two
            // bounds never cross.
            range.MyMax = 5;
            Assert.Equal(10, range.MyMax);
            range.MyMax = 80;
            Assert.Equal(50, range.MyMax);
            range.MyMin = 0;
            Assert.Equal(1, range.MyMin);
            // Five assignments are made but only four events are expected, so at least one must
            // raise none; this one repeats the value min already holds.
            range.MyMin = 1;

            Assert.Equal(4, changes);
        }

        [Fact]
        public void ErrorLogIsWrittenToTheFileItOpened()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Logs");
            ErrorFileStream.OpenStream("Error Log", folder, ".txt");
            ErrorFileStream.Write("Scope", "Change", new InvalidOperationException("bad division"));
            ErrorFileStream.CloseStream();
            // A second close and a write after closing must both pass without error, and the later
            // write must not reach the file.
            ErrorFileStream.CloseStream();
            ErrorFileStream.Write("after close");

            string text = File.ReadAllText(Path.Combine(folder, "Error Log.txt"));
            Assert.Contains("Scope.Change", text);
            Assert.Contains("bad division", text);
            Assert.DoesNotContain("after close", text);
            // Deletes the GUID folder, which is the parent of Logs, so the whole temporary tree
            // goes.
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }
    }
}
