using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GeneralItems.FlagsAndLocks;
using Online.ApplicationWide;
using Online.Helpers;
using Online.Singleton;
using SharedOnlineAndViewer.Helpers;

namespace Online
{
    /// <summary>
    /// The main window: the scopes, the harmonic analysis and the power analysis, one tab each
    /// (the tab index is the one the zoom reset reads). Closing it ends the program.
    /// </summary>
    public partial class BasicWindow : Window
    {
        /// <summary>
        /// Set once the window has been drawn; the connect waits for it.
        /// </summary>
        public volatile bool isRendringComplete = false;

        /// <summary>
        /// Set when the closing has begun; the window closes once the closing is done.
        /// </summary>
        private bool isClosingStarted = false;

        private bool isShutDownComplete = false;

        public BasicWindow()
        {
            InitializeComponent();
            DataContext = AppResources.MyMainViewModel;
        }

        private void BasicWindow_ContentRendered(object sender, EventArgs e)
        {
            isRendringComplete = true;
        }

        /// <summary>
        /// The image of the visual area of the shown tab. For a black-and-white image the caller
        /// has already switched to the print theme. The plots are WinForms controls, which a
        /// render of the WPF area leaves blank, so each is drawn over the render at its place.
        /// </summary>
        public System.Drawing.Bitmap GetVisualAreaImage(bool isBlackAndWhite)
        {
            FrameworkElement area = VisualArea();
            string file = VisualSaverAndPrinter.Instance.SaveUIAsGraphicFile(area, AppStrings.FileLocations + "\\VisualArea", ".png");
            if (file == null)
                return null;

            System.Drawing.Bitmap image = VisualSaverAndPrinter.Instance.ConcatenateBitmaps(
                new List<ContatenateImagesInfo> { new ContatenateImagesInfo { Name = file, Left = 0, Top = 0 } });
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
                SharedOnlineAndViewer.Views.HostedPlots.Draw(area, g);
            return image;
        }

        /// <summary>
        /// A black-and-white image is taken in the print theme.
        /// </summary>
        public bool IsPrintThemeNeeded(bool isBlackAndWhite)
        {
            return isBlackAndWhite;
        }

        private FrameworkElement VisualArea()
        {
            switch (ViewTabs.SelectedIndex)
            {
                case 0:
                    return plotterView.visualPortion;
                case 1:
                    return analysisView.visualPortion;
                default:
                    return powerAnalysisView.visualPortion;
            }
        }

        /// <summary>
        /// The program's way out: the state is saved; the probes are disconnected while the link
        /// to the service is still up, as the disconnect unlocks them there; then the flag stops
        /// every loop and command, and the device thread leaves the service and saves each probe's
        /// settings. The disconnect and the device thread call back into this window's thread, so
        /// they are waited for on a worker thread and the window closes when they are done.
        /// </summary>
        private void BasicWindow_Closing(object sender, CancelEventArgs e)
        {
            if (isShutDownComplete)
                return;

            e.Cancel = true;
            if (isClosingStarted)
                return;

            isClosingStarted = true;

            MainViewModelMulti viewModel = AppResources.MyMainViewModel;
            viewModel.Serialize();

            Task.Run(() =>
            {
                // A change under way (a connect, a rate change) ends first. The disconnect clears
                // IsInputActive after it is counted among the queued changes, and is uncounted when
                // done.
                WaitForQueuedChanges();
                if (AppFlagsAndLocks.IsInputActive)
                {
                    viewModel.MyHardwareSettings.ChangeAsync(HardwareSettingsAsyncCommands.Disconnect);
                    while (AppFlagsAndLocks.IsInputActive)
                        Thread.Sleep(20);
                    WaitForQueuedChanges();
                }

                AppFlagsAndLocks.IsAppClosing = true;
                viewModel.MyHardwareSettings.WaitForThreadCompletion();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    isShutDownComplete = true;
                    Close();
                }));
            });
        }

        private static void WaitForQueuedChanges()
        {
            while (BasicFlagsAndLocks.MyQueuedChangesCounter > 0)
                Thread.Sleep(20);
        }
    }
}
