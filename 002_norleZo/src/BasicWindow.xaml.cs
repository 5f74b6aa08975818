using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GeneralItems.FlagsAndLocks;
using norleZo.ApplicationWide;
using norleZo.Singleton;
using SharedOnlineAndViewer.Helpers;

namespace norleZo
{
    /// <summary>
    /// The viewer's main window: the scopes, the harmonic analysis and the power analysis, one
    /// tab each (the tab index is the one the zoom reset reads). Closing it ends the program.
    /// </summary>
    public partial class BasicWindow : Window
    {
        private bool isClosingStarted = false;

        private bool isShutDownComplete = false;

        public BasicWindow()
        {
            InitializeComponent();
            DataContext = AppResources.MyMainViewModel;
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
                    return analysisArea;
                default:
                    return powerAnalysisView.visualPortion;
            }
        }

        /// <summary>
        /// Waits on a worker for the changes under way (opening a file calls back into this
        /// window's thread), then raises the closing flag, which ends the player's and the
        /// displays' loops, saves the state (which also unloads the open file and keeps its
        /// settings in it) and closes the window.
        /// </summary>
        private void BasicWindow_Closing(object sender, CancelEventArgs e)
        {
            if (isShutDownComplete)
                return;

            e.Cancel = true;
            if (isClosingStarted)
                return;

            isClosingStarted = true;

            Task.Run(() =>
            {
                while (BasicFlagsAndLocks.MyQueuedChangesCounter > 0)
                    Thread.Sleep(20);

                AppFlagsAndLocks.IsAppClosing = true;
                AppResources.MyMainViewModel.Serialize();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    isShutDownComplete = true;
                    Close();
                }));
            });
        }
    }
}
