/*
 * Runs an offset removal across every device package from a UI command. The command starts a
 * background task that counts itself in the shared queued-changes counter, takes the shared change
 * lock and shows a modal busy window. It then raises IsRemovingOffset on each package's
 * communicator and polls until none still reports it. When every flag has cleared, each package
 * takes its communicator's OffsetTrack as its OffsetTracker; a lost connection ends the wait
 * without copying.
 */
#region Using Directives
using Online.ApplicationWide;
using System;
using System.Reflection;
using System.Threading.Tasks;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using SharedOnlineAndViewer.SingleInstance;
#endregion

namespace Online.OffsetRemoval
{
    public class OffsetRemover
    {
        private DelegateCommandManual<object> _RemoveOffsetCmd;
        public DelegateCommandManual<object> RemoveOffsetCmd
        {
            get { return _RemoveOffsetCmd; }
            set { _RemoveOffsetCmd = value; }
        }

        /// <summary>
        /// Always enabled, so the command can be issued while a removal runs; the second task then
        /// waits on LockChanges behind the first.
        /// </summary>
        private bool RemoveOffsetCmd_CanExecute(object obj)
        {
            return true;
        }
        private void RemoveOffsetCmd_Execute(object obj)
        {
            RemoveOffsetAsync();
        }
        public OffsetRemover()
        {
            RemoveOffsetCmd = new DelegateCommandManual<object>(RemoveOffsetCmd_Execute, RemoveOffsetCmd_CanExecute);
        }

        /// <summary>
        /// Returns to the caller at once. The counter is raised before any work and lowered in
        /// finally, so it returns to its prior value whether the removal succeeds, is cancelled or
        /// throws.
        /// </summary>
        private void RemoveOffsetAsync()
        {
            System.Threading.Tasks.Task.Run(
                                                  () =>
                                                  {
                                                      lock (BasicFlagsAndLocks.LockWorkerCounter)
                                                      {
                                                          BasicFlagsAndLocks.MyQueuedChangesCounter++;
                                                      }
                                                      try
                                                      {
                                                          OffsetRemoveRunOnAsync();
                                                      }
                                                      catch (TaskCanceledException)
                                                      { }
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
        /// Holding LockChanges for the whole removal keeps it from overlapping other work that
        /// takes the same lock. Errors from RemoveIt are logged and swallowed, so the busy window
        /// is still closed afterwards.
        /// </summary>
        private void OffsetRemoveRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Offset removal in progress ............";
                AppResources.MyMainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                try
                {
                    RemoveIt();
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Sets the flag on every package before waiting, so no package waits for another to be
        /// started. The calling thread then blocks until all finish or the connection drops.
        /// </summary>
        public void RemoveIt()
        {
            for (int i = 0; i < AppResources.MyMainViewModel.MyDevicePackages.Count; i++) AppResources.MyMainViewModel.MyDevicePackages[i].MyCommunicator.IsRemovingOffset = true;
            WaitForCompletion();
        }

        /// <summary>
        /// Each pass checks the communicators and stops at the first one still removing; a pass
        /// that finds none ends the loop with Success true. Between passes it sleeps 10 ms, and a
        /// disconnect seen after the sleep breaks out with Success still false.
        /// </summary>
        public void WaitForCompletion()
        {
            bool Success = false;
            while (!Success)
            {
                Success = true;

                for (int i = 0; i < AppResources.MyMainViewModel.MyDevicePackages.Count; i++)
                {
                    if (AppResources.MyMainViewModel.MyDevicePackages[i].MyCommunicator.IsRemovingOffset)
                    {
                        Success = false;
                        break;
                    }
                }
                System.Threading.Thread.Sleep(10);
                if (!SharedFlags.Instance.IsConnected)
                {
                    break;
                }
            }

            // Offsets are copied only on full completion, so a disconnect mid-removal leaves each
            // package's previous OffsetTracker as it was.
            if (Success)
            {
                for (int i = 0; i < AppResources.MyMainViewModel.MyDevicePackages.Count; i++) AppResources.MyMainViewModel.MyDevicePackages[i].OffsetTracker = AppResources.MyMainViewModel.MyDevicePackages[i].MyCommunicator.OffsetTrack;
            }
        }
    }
}
