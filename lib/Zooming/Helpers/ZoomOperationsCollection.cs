using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using GeneralItems.Interfaces;
using Zooming.Enums;
using Zooming.Interfaces;

namespace Zooming.Helpers
{
    /// <summary>
    /// The zoom history of the oscilloscope, the spectrum and the analysis preview, with the zoom
    /// mode the mouse is in. A view asks for a new step before it zooms and fills it with what it
    /// is about to change; undoing hands the step back to the view's UndoZoom, newest step first.
    /// Only the selected mode is kept with a saved file; the steps are not.
    /// </summary>
    [Serializable]
    public class ZoomOperationsCollection
    {
        internal enum ZoomArea
        {
            Spatial,
            Spectral,
            PreviewAnalysis
        }

        [NonSerialized]
        private IMainViewModelItemsGetter mainViewModel;

        [NonSerialized]
        private List<ZoomInternalOperation> history = new List<ZoomInternalOperation>();

        private ZoomModeTypes _SelectedZoomMode = ZoomModeTypes.None;

        [field: NonSerialized]
        public event EventHandler<EventArgs> ZoomModeChanged;

        [field: NonSerialized]
        public event EventHandler<EventArgs> IsZoomableChanged;

        public ZoomOperationsCollection(IMainViewModelItemsGetter mainViewModel)
        {
            this.mainViewModel = mainViewModel;
        }

        #region Zoom mode

        public ZoomModeTypes SelectedZoomMode
        {
            get { return _SelectedZoomMode; }
            private set
            {
                if (_SelectedZoomMode == value)
                    return;

                bool wasZoomable = IsZoomable;
                _SelectedZoomMode = value;
                EventHandler<EventArgs> ev = ZoomModeChanged;
                if (ev != null)
                    ev(this, EventArgs.Empty);
                ev = IsZoomableChanged;
                if (wasZoomable != IsZoomable && ev != null)
                    ev(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A mouse drag zooms only while a zoom mode is selected.
        /// </summary>
        public bool IsZoomable
        {
            get { return _SelectedZoomMode != ZoomModeTypes.None; }
        }

        /// <summary>
        /// Steps through the modes in the order of the toolbar's zoom buttons: both axes, Y, X,
        /// then none again.
        /// </summary>
        public void SwitchZoomMode()
        {
            switch (_SelectedZoomMode)
            {
                case ZoomModeTypes.None:
                    SelectedZoomMode = ZoomModeTypes.BothXY;
                    break;
                case ZoomModeTypes.BothXY:
                    SelectedZoomMode = ZoomModeTypes.Y;
                    break;
                case ZoomModeTypes.Y:
                    SelectedZoomMode = ZoomModeTypes.X;
                    break;
                default:
                    SelectedZoomMode = ZoomModeTypes.None;
                    break;
            }
        }

        public void SelectZoomNone()
        {
            SelectedZoomMode = ZoomModeTypes.None;
        }

        #endregion

        #region New steps

        public ZoomInternalOperation GetNewSpatialOperation()
        {
            return AddOperation(ZoomArea.Spatial);
        }

        public ZoomInternalOperation GetNewSpectralOperation()
        {
            return AddOperation(ZoomArea.Spectral);
        }

        public ZoomInternalOperation GetNewPreviewAnalysisOperation()
        {
            return AddOperation(ZoomArea.PreviewAnalysis);
        }

        private ZoomInternalOperation AddOperation(ZoomArea area)
        {
            ZoomInternalOperation operation = new ZoomInternalOperation(area);
            lock (history)
            {
                history.Add(operation);
            }
            return operation;
        }

        #endregion

        #region Undo

        public Task UndoLastSpatialZoomAsync()
        {
            return RunUndoAsync(() => UndoLast(area => area == ZoomArea.Spatial));
        }

        public Task UndoLastSpectralZoomAsync()
        {
            return RunUndoAsync(() => UndoLast(area => area == ZoomArea.Spectral));
        }

        public Task UndoLastPreviewAnalysisZoomAsync()
        {
            return RunUndoAsync(() => UndoLast(area => area == ZoomArea.PreviewAnalysis));
        }

        /// <summary>
        /// Undoes the newest step, whichever view it was made in.
        /// </summary>
        public Task ResetLastZoom()
        {
            return RunUndoAsync(() => UndoLast(area => true));
        }

        /// <summary>
        /// Undoes every step of the views on the given tab of the main window, newest first, so
        /// that they are back where they were before the first: tab 0 holds the oscilloscope and
        /// the spectrum, tab 1 the analysis preview.
        /// </summary>
        public Task ResetAllZoom(int tabIndex)
        {
            Func<ZoomArea, bool> isOnTab;
            if (tabIndex == 0)
                isOnTab = area => area != ZoomArea.PreviewAnalysis;
            else if (tabIndex == 1)
                isOnTab = area => area == ZoomArea.PreviewAnalysis;
            else
                return Task.CompletedTask;

            return RunUndoAsync(() =>
            {
                while (UndoLast(isOnTab)) { }
            });
        }

        /// <summary>
        /// Runs an undo on a worker thread under LockChanges, counted in the queued changes like
        /// the zooms themselves.
        /// </summary>
        private Task RunUndoAsync(Action undo)
        {
            return Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    lock (BasicFlagsAndLocks.LockChanges)
                    {
                        undo();
                    }
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }

        /// <summary>
        /// Takes the newest step of a matching view off the history and has its view undo it,
        /// holding that view's display lock. False when there was no such step.
        /// </summary>
        private bool UndoLast(Func<ZoomArea, bool> isMatch)
        {
            ZoomInternalOperation operation = null;
            lock (history)
            {
                for (int i = history.Count - 1; i >= 0; i--)
                {
                    if (isMatch(history[i].MyArea))
                    {
                        operation = history[i];
                        history.RemoveAt(i);
                        break;
                    }
                }
            }
            if (operation == null)
                return false;

            switch (operation.MyArea)
            {
                case ZoomArea.Spatial:
                    lock (BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        UndoIn(mainViewModel.MySharedSpatialScopeGetter, operation);
                    }
                    break;
                case ZoomArea.Spectral:
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        UndoIn(mainViewModel.MySharedSpectralScopeGetter, operation);
                    }
                    break;
                default:
                    UndoIn(mainViewModel.MyAnalaysisManagerGetter, operation);
                    break;
            }
            return true;
        }

        private static void UndoIn(object container, ZoomInternalOperation operation)
        {
            IZoomContainer zoomContainer = container as IZoomContainer;
            if (zoomContainer != null)
                zoomContainer.UndoZoom(operation);
        }

        #endregion

        #region Clearing

        public void ClearHistory()
        {
            lock (history)
            {
                history.Clear();
            }
        }

        /// <summary>
        /// Drops the spectrum's steps, e.g. when its units change and the stored values no longer
        /// apply.
        /// </summary>
        public void ClearSpectralHistory()
        {
            lock (history)
            {
                history.RemoveAll(operation => operation.MyArea == ZoomArea.Spectral);
            }
        }

        /// <summary>
        /// Drops the preview's steps without undoing them: a new data block has its own view.
        /// </summary>
        public void ClearPreviewAnalysisHistory()
        {
            lock (history)
            {
                history.RemoveAll(operation => operation.MyArea == ZoomArea.PreviewAnalysis);
            }
        }

        #endregion

        /// <summary>
        /// Takes the zoom mode from a loaded history (none without one) and starts with no steps.
        /// </summary>
        public void Deserialize(ZoomOperationsCollection source)
        {
            ClearHistory();
            SelectedZoomMode = source == null ? ZoomModeTypes.None : source.SelectedZoomMode;
        }
    }
}
