/*
 * Exercises the zoom history, which hands out spatial, spectral and preview-analysis steps and
 * later passes them back to their view's UndoZoom. A fake main view model serves as every view and
 * records the undone steps in order. The tests cover undo order within one view and across views,
 * resetting one tab's steps, clearing without undoing, the zoom-mode cycle with its change events,
 * and restoring only the mode from a serialized copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GeneralItems.Interfaces;
using Xunit;
using Zooming.Enums;
using Zooming.Helpers;
using Zooming.Interfaces;

namespace Zooming.Tests
{
    public class ZoomOperationsCollectionTests
    {
        /// <summary>
        /// Every view is the main view model itself; the steps undone are kept in one list.
        /// </summary>
        class MainViewModel : IMainViewModelItemsGetter, IZoomContainer
        {
            /// <summary>
            /// Records each step UndoZoom receives, in order, for comparison with the expected
            /// sequence.
            /// </summary>
            public readonly List<ZoomInternalOperation> Undone = new List<ZoomInternalOperation>();

            public void UndoZoom(ZoomInternalOperation historyItem)
            {
                Undone.Add(historyItem);
            }

            /// <summary>
            /// All three getters return this, so whichever view a step belongs to, its undo lands
            /// in Undone.
            /// </summary>
            public object MySharedSpatialScopeGetter { get { return this; } }
            public object MySharedSpectralScopeGetter { get { return this; } }
            public object MyAnalaysisManagerGetter { get { return this; } }
        }

        /// <summary>
        /// xUnit builds a new test-class instance for each fact, so Undone starts empty in every
        /// test.
        /// </summary>
        readonly MainViewModel mainViewModel = new MainViewModel();

        [Fact]
        public void UndoTakesTheNewestStepOfTheViewAndHandsItToThatView()
        {
            var history = new ZoomOperationsCollection(mainViewModel);
            var spatial1 = history.GetNewSpatialOperation();
            var spectral = history.GetNewSpectralOperation();
            var spatial2 = history.GetNewSpatialOperation();

            // The spatial undo takes spatial2. The two resets then take the newest remaining steps
            // across views, spectral and then spatial1, which leaves the last spatial undo with
            // nothing to add.
            history.UndoLastSpatialZoomAsync().Wait();
            history.ResetLastZoom().Wait();
            history.ResetLastZoom().Wait();
            history.UndoLastSpatialZoomAsync().Wait();

            Assert.Equal(new[] { spatial2, spectral, spatial1 }, mainViewModel.Undone);
        }

        [Fact]
        public void ResetAllUndoesTheSelectedTabsStepsNewestFirst()
        {
            var history = new ZoomOperationsCollection(mainViewModel);
            var spatial = history.GetNewSpatialOperation();
            var preview = history.GetNewPreviewAnalysisOperation();
            var spectral = history.GetNewSpectralOperation();

            // Tab 0 undoes the spatial and spectral steps newest first and leaves the preview
            // step; tab 1 then undoes only that preview step.
            history.ResetAllZoom(0).Wait();
            Assert.Equal(new[] { spectral, spatial }, mainViewModel.Undone);

            history.ResetAllZoom(1).Wait();
            Assert.Equal(new[] { spectral, spatial, preview }, mainViewModel.Undone);
        }

        [Fact]
        public void ClearingDropsStepsWithoutUndoingThem()
        {
            var history = new ZoomOperationsCollection(mainViewModel);
            var spatial = history.GetNewSpatialOperation();
            history.GetNewSpectralOperation();
            history.GetNewPreviewAnalysisOperation();

            // Clearing drops the spectral and preview steps without passing them to UndoZoom, so
            // the two resets undo only the spatial step.
            history.ClearSpectralHistory();
            history.ClearPreviewAnalysisHistory();
            history.ResetAllZoom(0).Wait();
            history.ResetAllZoom(1).Wait();
            Assert.Equal(new[] { spatial }, mainViewModel.Undone);

            history.GetNewSpatialOperation();
            // ClearHistory drops the new spatial step, so ResetLastZoom finds nothing and Undone
            // keeps its one item.
            history.ClearHistory();
            history.ResetLastZoom().Wait();
            Assert.Single(mainViewModel.Undone);
        }

        [Fact]
        public void SwitchingModesRaisesZoomabilityOnlyWhenItFlips()
        {
            var history = new ZoomOperationsCollection(mainViewModel);
            int zoomabilityChanges = 0, modeChanges = 0;
            history.IsZoomableChanged += (s, e) => zoomabilityChanges++;
            history.ZoomModeChanged += (s, e) => modeChanges++;

            // Expected trace: None to BothXY flips zoomability on, and two more switches reach X
            // without flipping it. The first SelectZoomNone flips it off, and the second raises
            // nothing. That gives four mode changes and two zoomability changes.
            history.SwitchZoomMode();
            Assert.Equal(ZoomModeTypes.BothXY, history.SelectedZoomMode);
            Assert.True(history.IsZoomable);
            history.SwitchZoomMode();
            history.SwitchZoomMode();
            Assert.Equal(ZoomModeTypes.X, history.SelectedZoomMode);
            history.SelectZoomNone();
            history.SelectZoomNone();

            Assert.False(history.IsZoomable);
            Assert.Equal(4, modeChanges);
            Assert.Equal(2, zoomabilityChanges);
        }

        [Fact]
        public void DeserializeTakesTheSavedModeAndStartsWithoutSteps()
        {
            var saved = new ZoomOperationsCollection(mainViewModel);
            saved.SwitchZoomMode();
            saved.GetNewSpatialOperation();
            // The BinaryFormatter round trip yields a separate copy that carries the BothXY mode
            // and one spatial step.
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, saved);
            stream.Position = 0;
            var loaded = (ZoomOperationsCollection)formatter.Deserialize(stream);

            var live = new ZoomOperationsCollection(mainViewModel);
            live.GetNewSpatialOperation();
            // Deserialize takes the saved mode but keeps neither the loaded step nor the live one,
            // so ResetLastZoom undoes nothing.
            live.Deserialize(loaded);
            live.ResetLastZoom().Wait();

            Assert.Equal(ZoomModeTypes.BothXY, live.SelectedZoomMode);
            Assert.Empty(mainViewModel.Undone);

            // Passing null resets the mode to None.
            live.Deserialize(null);
            Assert.Equal(ZoomModeTypes.None, live.SelectedZoomMode);
        }
    }
}
