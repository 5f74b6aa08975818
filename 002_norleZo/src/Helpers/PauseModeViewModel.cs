/*
 * Switches the display between pause and play. Setting IsPaused disables the play/pause control
 * and then applies the change. When ByPassPauseChecks is set, the change runs on the calling
 * thread. Otherwise a task counts itself in a shared counter and takes the change, spatial and
 * spectral locks in that order before applying it. IsPausedBuffered holds the mode actually
 * applied and lets a repeated request for the same mode be skipped. CenterTimeAtPause, written by
 * the display loop, is where the tracker is placed on pausing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace norleZo.Helpers
{
    public class PauseModeViewModel : BindableBase
    {
        MainViewModelMulti mainViewModel;
        decimal _CenterTimeAtPause;
        public decimal CenterTimeAtPause
        {
            get
            {
                return _CenterTimeAtPause;
            }
            set
            {
                _CenterTimeAtPause = value;
            }
        }
        bool _IsCenterTimeTakenAtPause;
        public bool IsCenterTimeTakenAtPause
        {
            get
            {
                return _IsCenterTimeTakenAtPause;
            }
            set
            {
                _IsCenterTimeTakenAtPause = value;
            }
        }
        bool _IsPlayPauseEnabled;
        public bool IsPlayPauseEnabled
        {
            get
            {
                return _IsPlayPauseEnabled;
            }
            set
            {
                _IsPlayPauseEnabled = value;
                OnPropertyChanged("IsPlayPauseEnabled");
            }
        }

        public bool IsPausedBuffered { get; set; }
        bool _IsPaused;
        public bool IsPaused
        {
            get
            {
                return _IsPaused;
            }
            set
            {
                // Assigning the current value does nothing unless ByPassPauseChecks forces it, but
                // the notification is raised either way.
                if (_IsPaused != value || ByPassPauseChecks)
                {
                    _IsPaused = value;
                    IsPlayPauseEnabled = false;
                    // With the bypass, the switch runs synchronously without the display locks.
                    // The bypass stays true during the call, so the IsPausedBuffered check inside
                    // is also skipped, and it is cleared afterwards so it covers one assignment
                    // only.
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
                OnPropertyChanged("IsPaused");
            }
        }
        private delegate void EmptyDelegate();
        public bool ByPassPauseChecks = false;
        public PauseModeViewModel()
        {
            // _IsPaused starts false, so this assignment counts as a change and queues a switch to
            // pause mode.
            IsPaused = true;
            mainViewModel = ApplicationWide.AppResources.MyMainViewModel;
        }

        /// <summary>
        /// The task is not awaited. MyQueuedChangesCounter, guarded by LockWorkerCounter, counts
        /// switches that are pending or running, and the finally block decrements it even when the
        /// switch throws. All exceptions are swallowed here.
        /// </summary>
        private void ChangeAsync(bool isPaused)
        {
            Task tsk = Task.Run(
            () =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    {
                        if (isPaused)
                        {
                            ConvertToPauseModeAsync();
                        }
                        else
                        {
                            ConvertToPlayModeAsync();
                        }
                    }
                }
                catch (TaskCanceledException)
                {

                }
                catch (Exception)
                {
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
        /// Holding both display locks makes this switch wait for any redraw in progress and blocks
        /// new redraws until the switch is done.
        /// </summary>
        private void ConvertToPauseModeAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        ConvertToPauseModeRunInBack();

                    }
                }
            }
        }

        public void ConvertToPauseModeRunInBack()
        {
            // A request to pause when already paused skips straight to re-enabling the control.
            if (!IsPausedBuffered || ByPassPauseChecks)
            {
                IsPausedBuffered = true;
                try
                {
                    // The tracker moves to the centre time recorded by the display loop before the
                    // scope changes mode and the tracker pauses, so the paused view matches the
                    // last window drawn.
                    if (mainViewModel.MyPlayer != null && mainViewModel.MyPlayer.Tracker != null)
                        mainViewModel.MyPlayer.Tracker.NewCurrentTime = (double)CenterTimeAtPause;
                    if(mainViewModel.MySharedSpatialScope !=  null)
                        mainViewModel.MySharedSpatialScope.ConvertToPauseMode();
                    if (mainViewModel.MyPlayer != null && mainViewModel.MyPlayer.Tracker != null)
                        mainViewModel.MyPlayer.Tracker.Pause();
                }
                catch (Exception err)
                {

                }
            }
            // This runs whether the switch ran, was skipped or threw, so the control is usable
            // again after each request that reaches this method.
            IsPlayPauseEnabled = true;
        }
        private void ConvertToPauseModeRunOnUI()
        {
        }

        private void ConvertToPlayModeAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        ConvertToPlayModeRunInBack();

                    }
                }
            }
        }

        public void ConvertToPlayModeRunInBack()
        {
            // Only a paused state, or a forced bypass, is switched to play. The scope returns to
            // play mode before the tracker resumes.
            if (IsPausedBuffered || ByPassPauseChecks)
            {
                IsPausedBuffered = false;
                try
                {
                    if (mainViewModel.MySharedSpatialScope != null)
                        mainViewModel.MySharedSpatialScope.ConvertToPlayMode();
                    mainViewModel.MyPlayer.Tracker.Play();
                }
                catch (Exception err)
                {


                }
            }
            // As on the pause path, this runs whether the switch ran, was skipped or threw.
            IsPlayPauseEnabled = true;
        }
        private void ConvertToPlayModeRunOnUI()
        {
        }
    }
}
