/*
 * Switches the application between paused and playing buffered modes when IsPaused changes. A
 * normal change disables the play/pause control and queues the switch on a thread-pool task. That
 * task counts itself in a shared counter and runs under a shared lock with other changes. Setting
 * ByPassPauseChecks first makes the next assignment switch synchronously, even when the value is
 * unchanged. isPausedBuffered records the mode last applied, so a switch to the mode already in
 * effect only re-enables the control.
 */
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using Online.ApplicationWide;
using SharedOnlineAndViewer.Helpers;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Online.Helpers
{
    public class PauseModeViewModel : BindableBase
    {
        #region ByPassPauseChecks Field
        /// <summary>
        /// The IsPaused setter clears this one-shot flag after a bypassed switch. The public
        /// RunInBack methods also honour it when called directly, but do not clear it.
        /// </summary>
        public bool ByPassPauseChecks = false;
        #endregion

        #region Interactability Property
        bool _IsPlayPauseEnabled;
        public bool IsPlayPauseEnabled
        {
            get { return _IsPlayPauseEnabled; }
            set { 
                _IsPlayPauseEnabled = value;
                OnPropertyChanged("IsPlayPauseEnabled");
            }
        }
        #endregion

        #region IsPaused Property
        bool _IsPaused; 

        /// <summary>
        /// Starts true, so the paused state set in the constructor changes no mode.
        /// </summary>
        private bool isPausedBuffered = true;

        public bool IsPaused
        {
            get { return _IsPaused; }
            set {

                if ((_IsPaused != value) || ByPassPauseChecks)
                {
                    _IsPaused = value;
                    IsPlayPauseEnabled = false;
                    if (ByPassPauseChecks)
                    {
                        if (_IsPaused)
                            ConvertToPauseModeRunInBack();
                        else
                            ConvertToPlayModeRunInBack();
                        ByPassPauseChecks = false;
                    }
                    else
                        ChangeAsync(_IsPaused);
                }

                // The notification is raised even when the value did not change.
                OnPropertyChanged("IsPaused");
            }
        }

        private void ChangeAsync(bool isPaused)
        {
            Task.Run(() =>
                {
                    // The counter is raised before the switch and lowered in finally, so it is
                    // restored even when the switch throws; all exceptions are swallowed.
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter++;
                    }

                    try
                    {
                        if (isPaused)
                            ConvertToPauseModeAsync();
                        else 
                            ConvertToPlayModeAsync();
                    }
                    catch (TaskCanceledException)
                    {}
                    catch (Exception)
                    {}
                    finally
                    {
                        lock (BasicFlagsAndLocks.LockWorkerCounter)
                        {
                            BasicFlagsAndLocks.MyQueuedChangesCounter--;
                        }
                    }

                }
            );
        }

        private void ConvertToPauseModeAsync()
        {
            // LockChanges allows one mode switch at a time, bracketed by DisableBoth and
            // EnableBoth.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("ConvertToPauseModeAsync");
                ConvertToPauseModeRunInBack();
                AppResources.EnableBoth("ConvertToPauseModeAsync");
            }
        }

        private delegate void EmptyDelegate();
        public void ConvertToPauseModeRunInBack()
        {
            if (!isPausedBuffered || ByPassPauseChecks){

                // Pause records the new mode before notifying the dispatcher and the shared scope,
                // whereas play records it after them.
                AppInfo.BufferedMode = OperationalModeType.Paused;
                isPausedBuffered = true;
                try
                {
                    // HoldChange only reads IsPaused; BeginInvoke queues it on the dispatcher
                    // thread without waiting.
                    AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(HoldChange));

                    if (AppResources.MyMainViewModel.MySharedSpatialScope != null)
                        AppResources.MyMainViewModel.MySharedSpatialScope.ConvertToPauseMode();
                }
                catch (Exception) { }//Important do not log this type of exceptions
            }

            IsPlayPauseEnabled = true;
        }

        private void ConvertToPauseModeRunOnUI()
        {
            
        }

        private void ConvertToPlayModeAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("ConvertToPlayModeAsync");
                ConvertToPlayModeRunInBack();
                AppResources.EnableBoth("ConvertToPlayModeAsync");
            }
        }

        public void ConvertToPlayModeRunInBack()
        {
            if (isPausedBuffered || ByPassPauseChecks)
            {
                try
                {
                    AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(HoldChange));

                    if (AppResources.MyMainViewModel.MySharedSpatialScope != null)
                        AppResources.MyMainViewModel.MySharedSpatialScope.ConvertToPlayMode();
                }
                catch (Exception) {} //Important do not log this type of exceptions

                isPausedBuffered = false;
                AppInfo.BufferedMode = OperationalModeType.Play;
            }

            IsPlayPauseEnabled = true;
        }

        private void ConvertToPlayModeRunOnUI()
        { 
            
        }

        private void HoldChange()
        {
            try
            {
                bool x = IsPaused;
            }
            catch (Exception err) { ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err); }
        }
        #endregion

        public PauseModeViewModel()
        {
            // _IsPaused starts false, so this queues a switch. Because isPausedBuffered is already
            // true, the switch only re-enables the control.
            IsPaused = true;
        }
    }
}
