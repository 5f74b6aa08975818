/*
 * Keeps the observable list of connected channels and two selections, and fans display, zoom,
 * division and position requests out to those channels. Add, remove and disconnect are forwarded
 * to the application dispatcher when called from another thread, so the bound collection changes
 * on the UI thread. Division and position changes act once per ChannelGroup, on its first channel
 * in list order. The grouping manager's IsTempGroupChanger is cleared during those loops and set
 * again afterwards. The spectral variants skip channels with no spectral scope, while the spatial
 * ones dereference MySpatialScope directly.
 */
using GeneralItems.Classes;
using norleZo.ApplicationWide;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Zooming.Helpers;

namespace norleZo.Channels
{
    public class ChannelManager : BindableBase
    {
        private ObservableCollection<Channel> _ConnectedChannels;
        /// <summary>
        /// The setter raises change notification on every assignment, even for the same collection,
        /// unlike the two selection properties.
        /// </summary>
        public ObservableCollection<Channel> ConnectedChannels
        {
            get
            {
                return _ConnectedChannels;
            }
            set
            {
                _ConnectedChannels = value;
                OnPropertyChanged("ConnectedChannels");
            }
        }

        private Channel _SelectedChannel;
        /// <summary>
        /// Notification fires only when the reference changes. Within this class it is only
        /// cleared, in DisconnectOnUIThread; adding and removing channels leave it alone.
        /// </summary>
        public Channel SelectedChannel
        {
            get { return _SelectedChannel; }
            set
            {
                if (_SelectedChannel != value)
                {
                    _SelectedChannel = value;
                    OnPropertyChanged("SelectedChannel");
                }
            }
        }

        private Channel _SelectedChannelAnalysis;
        /// <summary>
        /// Adding and removing channels keep this pointing at a listed channel. It takes the first
        /// channel when empty, and moves to the new first channel when its own channel is removed.
        /// </summary>
        public Channel SelectedChannelAnalysis
        {
            get { return _SelectedChannelAnalysis; }
            set
            {
                if (_SelectedChannelAnalysis != value)
                {
                    _SelectedChannelAnalysis = value;
                    OnPropertyChanged("SelectedChannelAnalysis");
                }
            }
        }

        public ChannelManager()
        {
            // Starts as an empty collection, so ConnectedChannels is non-null from construction
            // unless replaced through the setter.
            ConnectedChannels = new ObservableCollection<Channel>();
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher returns the calling thread's dispatcher, creating one if
        /// needed. Any thread other than the application's UI thread therefore takes the Invoke
        /// path, which blocks the caller until the UI thread has cleared the list.
        /// </summary>
        public void Disconnect()
        {
            if (Application.Current.Dispatcher != Dispatcher.CurrentDispatcher)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    DisconnectOnUIThread();
                });
            else
                DisconnectOnUIThread();
        }

        private void DisconnectOnUIThread()
        {
            try
            {
                // Clearing also resets SelectedChannel and SelectedChannelAnalysis, so they do not
                // refer to channels that are no longer in the list.
                ConnectedChannels.Clear();
                SelectedChannel = null;
                SelectedChannelAnalysis = null;
            }
            catch (Exception ex)
            {
                // Failures are logged to the error file and not rethrown, so callers get no sign
                // that the clear failed.
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void AddChannel(Channel channel)
        {
            if (Application.Current.Dispatcher != Dispatcher.CurrentDispatcher)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AddChannelOnUIThread(channel);
                });
            else
                AddChannelOnUIThread(channel);
        }

        /// <summary>
        /// Adding a channel that is already listed leaves the list unchanged. When no analysis
        /// channel is selected, the first listed channel is chosen; that is the new channel only
        /// when the list was empty. SelectedChannel is not touched.
        /// </summary>
        private void AddChannelOnUIThread(Channel channel)
        {
            try
            {
                if (!ConnectedChannels.Contains(channel))
                    ConnectedChannels.Add(channel);
                if (SelectedChannelAnalysis == null)
                    SelectedChannelAnalysis = ConnectedChannels[0];
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void RemoveChannel(Channel channel)
        {
            if (Application.Current.Dispatcher != Dispatcher.CurrentDispatcher)
                Application.Current.Dispatcher.Invoke(() =>
                {
                    RemoveChannelOnUIThread(channel);
                });
            else
                RemoveChannelOnUIThread(channel);
        }

        /// <summary>
        /// Removing a channel that is not listed leaves the list as it is, though the selection
        /// check below still runs.
        /// </summary>
        private void RemoveChannelOnUIThread(Channel channel)
        {
            try
            {
                if (ConnectedChannels.Contains(channel))
                    ConnectedChannels.Remove(channel);
                // The selection is refilled only when it is null and at least one channel remains.
                // Removing the selected channel itself clears it first.
                if (SelectedChannelAnalysis == channel)
                    SelectedChannelAnalysis = null;
                // Example: with A, B and C listed and A selected, removing A clears the selection
                // and then picks B, now at index 0.
                if (SelectedChannelAnalysis == null && ConnectedChannels.Count > 0)
                    SelectedChannelAnalysis = ConnectedChannels[0];
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses AppResources.MyDispatcher and Dispatcher.FromThread, which returns null for a
        /// thread without a dispatcher, so worker threads take the Invoke path. Only the Hold
        /// toggles go to the UI thread. DisplaySpectrum runs on the calling thread for every
        /// channel, between setting Hold to true and setting it back to false.
        /// </summary>
        public void DisplayAllChannelsSpectrum()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() => HoldSpectrumScopesRunOnUI(), DispatcherPriority.Normal);
            else
                HoldSpectrumScopesRunOnUI();

            for (int i = 0; i < ConnectedChannels.Count; i++)
                ConnectedChannels[i].DisplaySpectrum();

            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() => UnHoldSpectrumScopesRunOnUI(), DispatcherPriority.Normal);
            else
                UnHoldSpectrumScopesRunOnUI();
        }

        private void HoldSpectrumScopesRunOnUI()
        {
            try
            {
                // The null checks make this do nothing when the shared spectrum scope or its inner
                // scope is absent; the unhold method repeats them.
                if (AppResources.MyMainViewModel.MySharedSpectrumScope != null)
                    if (AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope != null)
                        AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.Hold = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void UnHoldSpectrumScopesRunOnUI()
        {
            try
            {
                if (AppResources.MyMainViewModel.MySharedSpectrumScope != null)
                    if (AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope != null)
                        AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.Hold = false;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Unlike the spectrum version, the whole loop runs on the UI thread, synchronously through
        /// Invoke when called from another thread.
        /// </summary>
        public void DisplayAllChannelsSpatial()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
            {
                AppResources.MyDispatcher.Invoke(() =>
                {
                    DisplayAllChannelsSpatialRunOnUI();
                }, DispatcherPriority.Normal);
            }
            else
                DisplayAllChannelsSpatialRunOnUI();
        }

        private void DisplayAllChannelsSpatialRunOnUI()
        {
            try
            {
                // Hold stays set across every DisplaySpatial call and is cleared before a single
                // Refresh at the end. Any exception, including a missing scope, is caught and
                // logged below.
                Ixvotix.PlotLab.Scope scope = AppResources.MyMainViewModel.MySharedSpatialScope.MyScope;
                scope.Hold = true;
                for (int i = 0; i < ConnectedChannels.Count; i++)
                {
                    ConnectedChannels[i].DisplaySpatial();
                }
                scope.Hold = false;
                scope.Refresh();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Calls ResetSpatialIndexers on each channel in turn; with no channels it does nothing.
        /// </summary>
        public void ResetSpatialMean()
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                ConnectedChannels[i].ResetSpatialIndexers();
            }
        }

        /// <summary>
        /// Every channel receives the same y bounds and operation, with no grouping and no scope
        /// check here.
        /// </summary>
        public void AdjustForZoomRegionSpatial(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                ConnectedChannels[i].AdjustForZoomRegionSpatial(yMin, yMax, zoomOperation);
            }
        }

        public void AdjustForZoomRegionSpectrum(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                ConnectedChannels[i].AdjustForZoomRegionSpectrum(yMin, yMax, zoomOperation);
            }
        }

        /// <summary>
        /// Forwards the undo to every channel; UndoZoomSpectrum below does the same for the
        /// spectral side.
        /// </summary>
        public void UndoZoomSpatial(ZoomInternalOperation zoomOperation)
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                ConnectedChannels[i].UndoZoomSpatial(zoomOperation);
            }
        }

        public void UndoZoomSpectrum(ZoomInternalOperation zoomOperation)
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                ConnectedChannels[i].UndoZoomSpectrum(zoomOperation);
            }
        }

        /// <summary>
        /// Applies to every channel, not once per group, and reads MySpatialScope without a null
        /// check, unlike SetPressedTimeDivisionsSpectral.
        /// </summary>
        public void SetPressedTimeDivisionsSpatial(double pointOfClick)
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
                ConnectedChannels[i].MySpatialScope.SetPressedTimeDivision(pointOfClick);
        }

        /// <summary>
        /// Only the first channel of each ChannelGroup in list order gets ChangeDivision; with A1
        /// and A2 in group A and B1 in group B, the calls go to A1 and B1. IsTempGroupChanger is
        /// false for the loop and then set to true, even if it was false before the call.
        /// </summary>
        public void ChangeDivisionsSpatial(double deltaY, double yDelta)
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                {
                    grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                    ConnectedChannels[i].MySpatialScope.ChangeDivision(deltaY, yDelta);
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;

        }

        public void SetPressedTimeDivisionsSpectral(double pointOfClick)
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (ConnectedChannels[i].MySpectralScope != null)
                    ConnectedChannels[i].MySpectralScope.SetPressedTimeDivision(pointOfClick);
            }
        }

        /// <summary>
        /// A group is claimed only by a channel that has a spectral scope. If A1 has none and A2
        /// does, A2 changes the division for group A.
        /// </summary>
        public void ChangeDivisionsSpectral(double deltaY, double yDelta)
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (ConnectedChannels[i].MySpectralScope != null)
                {
                    if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                    {
                        grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                        ConnectedChannels[i].MySpectralScope.ChangeDivision(deltaY, yDelta);
                    }
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Runs the IncreasePositionCommand of each group's first channel with a null parameter,
        /// without checking CanExecute first. The grouping and the IsTempGroupChanger bracket match
        /// ChangeDivisionsSpatial.
        /// </summary>
        public void IncreasePositionAllSpatial()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                {
                    grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                    ConnectedChannels[i].MySpatialScope.IncreasePositionCommand.Execute(null);
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Mirrors IncreasePositionAllSpatial, using DecreasePositionCommand instead.
        /// </summary>
        public void DecreasePositionAllSpatial()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                {
                    grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                    ConnectedChannels[i].MySpatialScope.DecreasePositionCommand.Execute(null);
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Channels without a spectral scope neither run the command nor claim their group, so a
        /// later member of that group may act for it.
        /// </summary>
        public void IncreasePositionAllSpectral()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (ConnectedChannels[i].MySpectralScope != null)
                {
                    if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                    {
                        grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                        ConnectedChannels[i].MySpectralScope.IncreasePositionCommand.Execute(null);
                    }
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Mirrors IncreasePositionAllSpectral, using DecreasePositionCommand with the same group
        /// and null-scope rules.
        /// </summary>
        public void DecreasePositionAllSpectral()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (ConnectedChannels[i].MySpectralScope != null)
                {
                    if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                    {
                        grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                        ConnectedChannels[i].MySpectralScope.DecreasePositionCommand.Execute(null);
                    }
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Acts on every channel, not once per group, and calls SetPressedTimePosition with no
        /// argument.
        /// </summary>
        public void SetAllChannelsSpatialPosition()
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                ConnectedChannels[i].MySpatialScope.SetPressedTimePosition();
            }
        }

        public void SetAllChannelsSpectralPosition()
        {
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (ConnectedChannels[i].MySpectralScope != null)
                    ConnectedChannels[i].MySpectralScope.SetPressedTimePosition();
            }
        }

        /// <summary>
        /// delta reaches ChangePosition on the first channel of each group unchanged, sign
        /// included.
        /// </summary>
        public void IncreasePositionSpatialAllChannels(double delta)
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                {
                    grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                    ConnectedChannels[i].MySpatialScope.ChangePosition(delta);
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// The spectral counterpart: channels without a spectral scope neither move nor claim their
        /// group.
        /// </summary>
        public void IncreasePositionSpectralAllChannels(double delta)
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            var grpToMove = new System.Collections.Generic.List<Grouping.ChannelGroup>();
            for (int i = 0; i < ConnectedChannels.Count; i++)
            {
                if (ConnectedChannels[i].MySpectralScope != null)
                {
                    if (!grpToMove.Contains(ConnectedChannels[i].MyChannelGroup))
                    {
                        grpToMove.Add(ConnectedChannels[i].MyChannelGroup);
                        ConnectedChannels[i].MySpectralScope.ChangePosition(delta);
                    }
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }
    }
}
