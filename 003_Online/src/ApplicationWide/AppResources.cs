/*
 * Holds the application-wide objects (main window, dispatcher, main view model, synchronization
 * context) as static fields. It also provides the switches that start and stop the spatial and
 * spectral input and display paths. Each private switch changes one volatile flag inside its lock,
 * then sleeps for a millisecond, which yields the thread. The public routines chain these switches
 * in mirror order. Stopping turns display off before input and resets indexes last; starting
 * resets indexes first and turns display on last. So, within these routines, indexes are reset
 * only while both flags of that path are off.
 */
using System.Windows.Threading;

namespace Online.ApplicationWide
{
    using System.Runtime.CompilerServices;
    using System.Threading;

    using Channels;



    using GeneralItems.Classes;

    using GeneralItems.FlagsAndLocks;


    using Ixvotix.PlotLab;

    using Online.DevicesManager;


    using System.Windows.Controls;
    using SharedOnlineAndViewer.Interfaces;

    public class AppResources : ITriggerDataContextSetter
    {
        #region Specialize Class

        private delegate void EmptyDelegate();
        #endregion Specialize Class

        #region Application Related
        public static BasicWindow MyMainWindow;

        public static Dispatcher MyDispatcher;

        public static MainViewModelMulti MyMainViewModel;

        public static SynchronizationContext MyContext;

        public static Scope MyInvokeScope;
        #endregion Application Related

        /// <summary>
        /// Gives any control the shared main view model as its binding context. Because the field
        /// is static, every instance hands out the same object, or null before it is assigned.
        /// </summary>
        public void SetTriggerDataContext(Control control)
        {
            control.DataContext = MyMainViewModel;
        }

        #region Specialized Methods

        private static void DisableSpatialInput()
        {
            lock (AppFlagsAndLocks.LockSpatialInput)
            {
                AppFlagsAndLocks.IsSpatialInputActive = false;
            }

            Thread.Sleep(1);
        }

        private static void DisableSpatialDisplay()
        {
            // The display flags are guarded by locks from BasicFlagsAndLocks rather than
            // AppFlagsAndLocks. A reader that needs them consistent with these writes takes that
            // lock.
            lock (BasicFlagsAndLocks.LockSpatialDisplay)
            {
                AppFlagsAndLocks.IsSpatialDisplayActive = false;
            }

            Thread.Sleep(1);
        }

        private static void EnableSpatialInput()
        {
            // The Refreshed flag is set before the Active flag, and both inside one lock. A thread
            // that takes the same lock and sees the input active therefore also sees the Refreshed
            // flag set.
            lock (AppFlagsAndLocks.LockSpatialInput)
            {
                AppFlagsAndLocks.IsSpatialInputActiveRefreshed = true;
                AppFlagsAndLocks.IsSpatialInputActive = true;
            }
            Thread.Sleep(1);
        }

        private static void EnableSpatialDisplay()
        {
            lock (BasicFlagsAndLocks.LockSpatialDisplay)
            {
                AppFlagsAndLocks.IsSpatialDisplayActive = true;
            }
            Thread.Sleep(1);
        }

        /// <summary>
        /// The order is: display off, input off, then every channel's spatial indexers reset. The
        /// view model must be assigned.
        /// </summary>
        public static void DisableSpatialBoth()
        {
            DisableSpatialDisplay();
            DisableSpatialInput();

            MyMainViewModel.MyChannelManager.ResetSpatialIndexes();
        }

        public static void EnableSpatialBoth()
        {
            MyMainViewModel.MyChannelManager.ResetSpatialIndexes();
            EnableSpatialInput();

            EnableSpatialDisplay();
        }

        private static void DisableSpectralInput()
        {
            lock (AppFlagsAndLocks.LockSpectralInput)
            {
                AppFlagsAndLocks.IsSpectralInputActive = false;
            }
            Thread.Sleep(1);
        }

        private static void DisableSpectralDisplay()
        {
            lock (BasicFlagsAndLocks.LockSpectralDisplay)
            {
                AppFlagsAndLocks.IsSpectralDisplayActive = false;
            }
            Thread.Sleep(1);
        }

        private static void EnableSpectralInput()
        {
            lock (AppFlagsAndLocks.LockSpectralInput)
            {
                AppFlagsAndLocks.IsSpectralInputActiveRefreshed = true;
                AppFlagsAndLocks.IsSpectralInputActive = true;
            }
            Thread.Sleep(1);
        }

        private static void EnableSpectralDisplay()
        {
            lock (BasicFlagsAndLocks.LockSpectralDisplay)
            {
                AppFlagsAndLocks.IsSpectralDisplayActive = true;
            }
            Thread.Sleep(1);
        }

        /// <summary>
        /// The spectral reset only affects channels marked as inputs, whereas the spatial reset
        /// covers every channel.
        /// </summary>
        public static void DisableSpectralBoth()
        {
            DisableSpectralDisplay();
            DisableSpectralInput();
            MyMainViewModel.MyChannelManager.ResetSpectralIndexes();
        }

        public static void EnableSpectralBoth()
        {
            MyMainViewModel.MyChannelManager.ResetSpectralIndexes();
            EnableSpectralInput();

            EnableSpectralDisplay();
        }

        /// <summary>
        /// When called without an argument, name receives the caller's member name. DisableAll and
        /// EnableAll pass their own names explicitly.
        /// </summary>
        public static void DisableBoth([CallerMemberName]string name = "")
        {
            DisableSpatialBoth();
            DisableSpectralBoth();
        }

        public static void EnableBoth([CallerMemberName]string name = "")
        {
            EnableSpatialBoth();
            EnableSpectralBoth();
        }

        /// <summary>
        /// Unlike the spatial and spectral switches, no sleep follows this one. The input indexers
        /// are reset after the lock is released, and EnableInput resets them before taking it.
        /// </summary>
        private static void DisableInput()
        {
            lock (AppFlagsAndLocks.LockInput)
            {
                AppFlagsAndLocks.IsInputActive = false;
            }

            MyMainViewModel.MyInputManager.ResetInputIndexers();
        }

        private static void EnableInput()
        {
            MyMainViewModel.MyInputManager.ResetInputIndexers();
            lock (AppFlagsAndLocks.LockInput)
            {
                AppFlagsAndLocks.IsInputActive = true;
            }
        }

        /// <summary>
        /// Both paths are stopped before the input. This is the reverse of EnableAll, which starts
        /// the input first.
        /// </summary>
        public static void DisableAll()
        {
            DisableBoth("DisableAll");
            DisableInput();
        }

        public static void EnableAll()
        {
            EnableInput();
            EnableBoth("EnableAll");
        }
        #endregion Specialized Methods
    }
}
