/*
 * Tests the single-selection rule of TwoStateSingleSelectableCollection: at most one item is
 * selected, and SelectionUpdated is raised once per change. When nothing is selected,
 * MySelectedIndex is -1 and MySelectedItem is null. With a lock object passed in, the event must
 * wait until the lock is free, and the setter must not block. Other tests cover an item added
 * already selected and restoring the selection from a binary-serialized copy.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Threading;
using GeneralItems.Classes;
using Xunit;

namespace GeneralItems.Tests
{
    public class SelectionTests
    {
        /// <summary>
        /// Builds the collection on the current thread's dispatcher with one DoublePrePostFormat
        /// per value, in order, so index i holds values[i].
        /// </summary>
        private static TwoStateSingleSelectableCollection MakeDivisions(params double[] values)
        {
            var divisions = new TwoStateSingleSelectableCollection(Dispatcher.CurrentDispatcher);
            foreach (double value in values)
                divisions.AddItem(new DoublePrePostFormat { MyPreFix = "Divs: ", MyPostFix = "V / Div", MyValue = value });
            return divisions;
        }

        [Fact]
        public void SelectingAnItemUnselectsThePreviousOneAndReportsIt()
        {
            var divisions = MakeDivisions(1, 2, 5);
            int updates = 0;
            divisions.SelectionUpdated += (s, e) => updates++;

            divisions.MyItems[0].IsSelected = true;
            divisions.MyItems[2].IsSelected = true;

            // Two updates, one per selection; unselecting item 0 implicitly is not counted as a
            // separate update.
            Assert.Equal(2, updates);
            Assert.Equal(2, divisions.MySelectedIndex);
            Assert.Equal(5, ((DoublePrePostFormat)divisions.MySelectedItem).MyValue);
            Assert.False(divisions.MyItems[0].IsSelected);

            // Unselecting the only selected item clears the selection and still counts as an
            // update.
            divisions.MyItems[2].IsSelected = false;
            Assert.Equal(3, updates);
            Assert.Equal(-1, divisions.MySelectedIndex);
            Assert.Null(divisions.MySelectedItem);
        }

        [Fact]
        public void WithLocksTheChangeIsReportedOnceTheLocksAreFreeWithoutBlockingTheCaller()
        {
            object lockChanges = new object();
            var sources = new TwoStateSingleSelectableCollection(Dispatcher.CurrentDispatcher, lockChanges);
            sources.AddItem(new DoublePrePostFormat { MyValue = 1 });
            var reported = new System.Threading.ManualResetEventSlim();
            sources.SelectionUpdated += (s, e) => reported.Set();

            // While this thread holds the lock, the selection must take effect at once, but the
            // event must not arrive within 200 ms.
            lock (lockChanges)
            {
                sources.MyItems[0].IsSelected = true;
                Assert.Equal(0, sources.MySelectedIndex);
                Assert.False(reported.Wait(200));
            }
            // Monitor locks are reentrant, so a report raised on this thread could not be held
            // back; the event arriving after release means it comes from another thread that
            // waited for the lock.
            Assert.True(reported.Wait(5000));
        }

        [Fact]
        public void AnItemAddedSelectedBecomesTheSelection()
        {
            // A null dispatcher is accepted, and the count below shows that events are still
            // raised.
            var edges = new TwoStateSingleSelectableCollection(null);
            int updates = 0;
            edges.SelectionUpdated += (s, e) => updates++;
            edges.AddItem(new TwoStateSelectUnselectEvent { MyName = "Rising" });
            edges.AddItem(new TwoStateSelectUnselectEvent { MyName = "Falling", IsSelected = true });

            // Only the second item arrives selected, which gives one update and index 1.
            Assert.Equal(1, updates);
            Assert.Equal(1, edges.MySelectedIndex);
        }

        [Fact]
        public void DeSerializeRestoresTheSavedIndexAndNullSelectsTheFirst()
        {
            var saved = MakeDivisions(1, 2, 5);
            saved.MyItems[1].IsSelected = true;
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, saved);
            stream.Position = 0;
            // The restored copy holds index 1 as selected, while the rebuilt collection below
            // selects index 2 before DeSerialize replaces that selection.
            var restored = (TwoStateSingleSelectableCollection)formatter.Deserialize(stream);

            var rebuilt = MakeDivisions(1, 2, 5);
            rebuilt.MyItems[2].IsSelected = true;
            rebuilt.DeSerialize(restored);
            Assert.Equal(1, rebuilt.MySelectedIndex);

            // With null there is no saved index, and the first item is selected.
            rebuilt.DeSerialize(null);
            Assert.Equal(0, rebuilt.MySelectedIndex);
        }
    }
}
