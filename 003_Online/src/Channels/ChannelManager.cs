/*
 * Keeps the observable list of connected channels, with two selections, and fans commands out to
 * each channel's spatial and spectral scopes. Adding, removing and disconnecting are marshalled
 * synchronously onto the application dispatcher, so those changes run on that thread. The other
 * methods run on the caller's thread and index the list directly. Division and position changes
 * reach one channel per ChannelGroup while the grouping manager's IsTempGroupChanger is held
 * false. The display methods evaluate and draw the selected channels, then refresh the shared plot
 * once on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using GeneralItems.Classes;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Grouping;
using Online.ApplicationWide;
using Zooming.Helpers;

namespace Online.Channels
{
    public class ChannelManager : BindableBase
    {
        #region Fields

        /// <summary>
        /// Replaced only through the ConnectedChannels setter, which raises a change notification
        /// even when the same collection is assigned again.
        /// </summary>
        private ObservableCollection<Channel> _ConnectedChannels;

        private Channel _SelectedChannel;
        private Channel _SelectedChannelAnalysis;

        #endregion Fields

        #region Properties
        public ObservableCollection<Channel> ConnectedChannels
        {
            get { return _ConnectedChannels; }
            set
            {
                _ConnectedChannels = value;
                OnPropertyChanged("ConnectedChannels");
            }
        }

        public Channel SelectedChannel
        {
            get { return _SelectedChannel; }
            set
            {
                // An equal value returns early without raising PropertyChanged, so reassigning the
                // current channel causes no notification.
                if (_SelectedChannel == value)
                {
                    return;
                }

                _SelectedChannel = value;
                OnPropertyChanged("SelectedChannel");
            }
        }

        public Channel SelectedChannelAnalysis
        {
            get { return _SelectedChannelAnalysis; }
            set
            {
                if (_SelectedChannelAnalysis == value)
                {
                    return;
                }

                _SelectedChannelAnalysis = value;
                OnPropertyChanged("SelectedChannelAnalysis");
            }
        }

        #endregion Properties

        #region Constructor

        public ChannelManager()
        {
            ConnectedChannels = new ObservableCollection<Channel>();
        }

        #endregion Constructor

        #region Connect-Disconnect Methods

        public void Disconnect()
        {
            // On a worker thread, Dispatcher.CurrentDispatcher returns that thread's own
            // dispatcher, creating one if needed, so it differs from the application's. The work
            // is then sent over with Invoke, which blocks until it finishes.
            if (Application.Current.Dispatcher != Dispatcher.CurrentDispatcher)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    DisconnectOnUIThread();
                });
            }
            else
            {
                DisconnectOnUIThread();
            }
        }

        private void DisconnectOnUIThread()
        {
            // Any exception from the clear is written to the error file and swallowed. A failed
            // disconnect can therefore leave channels in the list without the caller knowing.
            // The selections are cleared with the list, so they do not refer to removed channels.
            try
            {
                ConnectedChannels.Clear();
                SelectedChannel = null;
                SelectedChannelAnalysis = null;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        #endregion Connect-Disconnect Methods

        #region Channel Manipulation Methods

        public void AddChannel(Channel channel)
        {
            if (Application.Current.Dispatcher != Dispatcher.CurrentDispatcher)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    AddChannelOnUIThread(channel);
                });
            }
            else
            {
                AddChannelOnUIThread(channel);
            }
        }

        private void AddChannelOnUIThread(Channel channel)
        {
            try
            {
                // Contains uses the channel's equality, so adding a channel that is already listed
                // leaves the list unchanged.
                if (!ConnectedChannels.Contains(channel))
                {
                    ConnectedChannels.Add(channel);
                }
                // Only the analysis selection gets a default here; SelectedChannel is not touched.
                // Example: adding A to an empty list selects A for analysis, and adding B later
                // keeps A selected.
                if (SelectedChannelAnalysis == null)
                {
                    if (ConnectedChannels.Count > 0)
                    {
                        SelectedChannelAnalysis = ConnectedChannels[0];
                    }
                }
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        public void RemoveChannel(Channel channel)
        {
            if (Application.Current.Dispatcher != Dispatcher.CurrentDispatcher)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    RemoveChannelOnUIThread(channel);
                });
            }
            else
            {
                RemoveChannelOnUIThread(channel);
            }
        }

        private void RemoveChannelOnUIThread(Channel channel)
        {
            // Unlike the add path, exceptions here are not caught. They reach the caller, passing
            // through Invoke when the call came from another thread.
            if (ConnectedChannels.Contains(channel))
            {
                ConnectedChannels.Remove(channel);
            }

            // If the analysis selection is null or was the removed channel, it falls back to the
            // first remaining channel.
            if (SelectedChannelAnalysis == channel)
            {
                SelectedChannelAnalysis = null;
            }
            // Example: with [A, B] and A selected for analysis, removing A leaves [B] with B
            // selected. Removing B then leaves an empty list and a null selection.
            if (SelectedChannelAnalysis == null)
            {
                if (ConnectedChannels.Count > 0)
                {
                    SelectedChannelAnalysis = ConnectedChannels[0];
                }
            }
        }

        #endregion Channel Manipulation Methods

        #region Scope-Spectrum Methods

        public void DisplayAllChannelsSpectrum()
        {
            // Calls DisplaySpectrum on every channel, unlike DisplaySpectralData, which filters by
            // IsSelectedSpectralBuffered.
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].DisplaySpectrum();
            }
        }

        public void ResetSpatialIndexes()
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].ResetSpatialIndexers();
            }
        }

        public void ResetSpectralIndexes()
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                // Only channels with IsInput set are reset. AppResources calls this only while the
                // spectral input and display flags are off.
                if (ConnectedChannels[counter].IsInput)
                {
                    ConnectedChannels[counter].ResetSpectralIndexers();
                }
            }
        }

        #endregion Scope-Spectrum Methods

        #region Zoom Methods

        /// <summary>
        /// Forwards the same range and operation unchanged to every channel, in list order.
        /// </summary>
        public void AdjustForZoomRegionSpatial(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].AdjustForZoomRegionSpatial(yMin, yMax, zoomOperation);
            }
        }

        public void AdjustForZoomRegionSpectrum(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].AdjustForZoomRegionSpectrum(yMin, yMax, zoomOperation);
            }
        }

        public void UndoZoomSpatial(ZoomInternalOperation zoomOperation)
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].UndoZoomSpatial(zoomOperation);
            }
        }

        public void UndoZoomSpectrum(ZoomInternalOperation zoomOperation)
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].UndoZoomSpectrum(zoomOperation);
            }
        }

        #endregion Zoom Methods

        #region Division Methods

        /// <summary>
        /// Applied to every channel, not once per group as ChangeDivisionsSpatial does.
        /// </summary>
        public void SetPressedTimeDivisionsSpatial(double pointOfClick)
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].MySpatialScope.SetPressedTimeDivision(pointOfClick);
            }
        }

        public void ChangeDivisionsSpatial(double deltaY, double yDelta)
        {
            // The grouping manager is reached through AppResources.MyMainViewModel, which must be
            // set. IsTempGroupChanger stays false for the whole loop and is set to true at the
            // end, even if it was false on entry.
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            // Tracks the groups already handled, so only the first channel of each group gets the
            // call. Example: with A and B in G1 and C in G2, the calls go to A and C only.
            // Channels whose group is null count as one group, because the list can hold and match
            // null.
            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                {
                    changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                    ConnectedChannels[counter].MySpatialScope.ChangeDivision(deltaY, yDelta);
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        public void SetPressedTimeDivisionsSpectral(double pointOfClick)
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (ConnectedChannels[counter].MySpectralScope != null)
                {
                    ConnectedChannels[counter].MySpectralScope.SetPressedTimeDivision(pointOfClick);
                }
            }
        }

        public void ChangeDivisionsSpectral(double deltaY, double yDelta)
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                // The group check sits inside the scope check, so a group is marked only by a
                // channel that has a spectral scope. A later member with a scope still gets the
                // call if earlier members had none.
                if (ConnectedChannels[counter].MySpectralScope != null)
                {
                    if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                    {
                        changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                        ConnectedChannels[counter].MySpectralScope.ChangeDivision(deltaY, yDelta);
                    }
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        #endregion Division Methods

        #region Time-Buffer Methods

        public void IncreasePositionAllSpatial()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                {
                    changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                    // Executed with a null parameter, once per group, in list order.
                    ConnectedChannels[counter].MySpatialScope.IncreasePositionCommand.Execute(null);
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        public void DecreasePositionAllSpatial()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                {
                    changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                    ConnectedChannels[counter].MySpatialScope.DecreasePositionCommand.Execute(null);
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        public void IncreasePositionAllSpectral()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            // Only channels that have a spectral scope are visited, and the command executed is
            // the spectral scope's IncreasePositionCommand.
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (ConnectedChannels[counter].MySpectralScope != null)
                {
                    if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                    {
                        changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                        ConnectedChannels[counter].MySpectralScope.IncreasePositionCommand.Execute(null);
                    }
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        public void DecreasePositionAllSpectral()
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            // Only channels that have a spectral scope are visited, and the command executed is
            // the spectral scope's DecreasePositionCommand.
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (ConnectedChannels[counter].MySpectralScope != null)
                {
                    if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                    {
                        changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                        ConnectedChannels[counter].MySpectralScope.DecreasePositionCommand.Execute(null);
                    }
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Applied to every channel, not once per group.
        /// </summary>
        public void SetAllChannelsSpatialPosition()
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                ConnectedChannels[counter].MySpatialScope.SetPressedTimePosition();
            }
        }

        public void SetAllChannelsSpectralPosition()
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (ConnectedChannels[counter].MySpectralScope != null)
                {
                    ConnectedChannels[counter].MySpectralScope.SetPressedTimePosition();
                }
            }
        }

        public void IncreasePositionSpatialAllChannels(double delta)
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                {
                    changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                    // The same delta goes to the first channel of each group.
                    ConnectedChannels[counter].MySpatialScope.ChangePosition(delta);
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        public void IncreasePositionSpectralAllChannels(double delta)
        {
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            List<ChannelGroup> changedGroups = new List<ChannelGroup>();

            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (ConnectedChannels[counter].MySpectralScope != null)
                {
                    if (!changedGroups.Contains(ConnectedChannels[counter].MyChannelGroup))
                    {
                        changedGroups.Add(ConnectedChannels[counter].MyChannelGroup);
                        ConnectedChannels[counter].MySpectralScope.ChangePosition(delta);
                    }
                }
            }

            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        #endregion Time-Buffer Methods

        #region Same Method for All Channels
        public void DisplaySpatialData()
        {
            // Evaluation and drawing run on the caller's thread, and only for channels with
            // IsSelectedSpatialBuffered set.
            for(var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (ConnectedChannels[counter].IsSelectedSpatialBuffered)
                {
                    ConnectedChannels[counter].EvaluateSpatial();
                    ConnectedChannels[counter].DisplaySpatial();
                }
            }

            // Requires at least one connected channel, because the shared scope is reached through
            // the first one. Hold is cleared for a single Refresh and then set again, so the plot
            // ends each call held. Invoke blocks until the refresh has run.
            Application.Current.Dispatcher.Invoke(delegate
            {
                ConnectedChannels[0].MySpatialScope.MySharedSpatialScope.MyScope.Hold = false;
                ConnectedChannels[0].MySpatialScope.MySharedSpatialScope.MyScope.Refresh();
                ConnectedChannels[0].MySpatialScope.MySharedSpatialScope.MyScope.Hold = true;
            });  
        }

        public void DisplaySpectralData()
        {
            for (var counter = 0; counter < ConnectedChannels.Count; counter++)
            {
                if (ConnectedChannels[counter].IsSelectedSpectralBuffered)
                {
                    ConnectedChannels[counter].EvaluateSpectral();
                    ConnectedChannels[counter].DisplaySpectrum();
                }
            }

            Application.Current.Dispatcher.Invoke(delegate
            {
                // Uses the first channel that has a spectral scope. If none has one, no refresh
                // happens, and an empty list is handled without error.
                var spectralChannel = ConnectedChannels.FirstOrDefault(c => c.MySpectralScope != null);
                if (spectralChannel != null)
                {
                    spectralChannel.MySpectralScope.MySharedSpectrumScope.MyScope.Hold = false;
                    spectralChannel.MySpectralScope.MySharedSpectrumScope.MyScope.Refresh();
                    spectralChannel.MySpectralScope.MySharedSpectrumScope.MyScope.Hold = true;
                }
            });
        }
        #endregion //Same Method for All Channels
    }
}
