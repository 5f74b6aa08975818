/*
 * Code-behind for a toolbar control that launches an external viewer program, cycles a
 * three-position zoom selector and hides control groups as the toolbar narrows. The launcher reads
 * an install path from the local machine registry and starts the executable if it exists,
 * otherwise showing a modal message. Both arrow handlers share one index, kept within 0 to 2, that
 * selects the single visible zoom panel and disables the arrow at either end. The size-change
 * handler compares the new width with fixed thresholds and collapses groups one by one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Online.Views
{
    public partial class ToolBarView4 : UserControl
    {
        /// <summary>
        /// Index of the zoom panel shown: 0 for ZoomBoth, 1 for ZoomY, 2 for ZoomX.
        /// </summary>
        [NonSerialized]
        int zoomBtnViewedSelectionIndex = 0;

        public ToolBarView4()
        {
            InitializeComponent();
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stays false for a missing key, a missing or non-string value, or an absent file;
                // all of these lead to the same not-installed message.
                bool wasStarted = false;

                string viewerKeyPath = "SOFTWARE\\Soldalin Technologies\\intelliSENS Viewer";
                // Registry32 opens the 32-bit view of the local machine hive, so on 64-bit Windows
                // the key is looked up where 32-bit installers write it.
                using (Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                {
                    using (Microsoft.Win32.RegistryKey key = hklm.OpenSubKey(viewerKeyPath))
                    {
                        if (key != null)
                        {
                            var keyObject = key.GetValue("Installation Path");
                            // The type test alone already rejects null.
                            if (keyObject != null && keyObject is string)
                            {
                                string keyValue = (string)keyObject;
                                string exePath = keyValue + "\\intelliSENS Viewer.exe";

                                if (System.IO.File.Exists(exePath))
                                {
                                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                                    proc.StartInfo.FileName = exePath;
                                    // The process is started without waiting for it; the handler
                                    // returns right away.
                                    proc.Start();
                                    wasStarted = true;
                                }
                            }
                        }
                    }
                }

                if (!wasStarted)
                {
                    GeneralItems.Classes.UIResponseBasic.DisplayModalMessageSameThread(new GeneralItems.Classes.WPFMessageBoxViewModel("Application Missing", "intelliSENS Viewer is not installed on this machine", MessageBoxButton.OK));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the registry access or the process start is logged with the
                // class and method names, then its message is shown in a modal box.
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                GeneralItems.Classes.UIResponseBasic.DisplayModalMessageSameThread(new GeneralItems.Classes.WPFMessageBoxViewModel("Error Opening Viewer Software", ex.Message, MessageBoxButton.OK));
            }
        }

        private void LeftBtn_Click(object sender, RoutedEventArgs e)
        {
            zoomBtnViewedSelectionIndex--;
            ZoomBoth.Visibility = System.Windows.Visibility.Collapsed;
            ZoomY.Visibility = System.Windows.Visibility.Collapsed;
            ZoomX.Visibility = System.Windows.Visibility.Collapsed;

            // Starting from 1, the decrement lands on 0 and reaches the else branch; any value
            // below 1 is clamped back to 0 there, which keeps the left end fixed.
            if (zoomBtnViewedSelectionIndex == 2)
            {
                ZoomX.Visibility = System.Windows.Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = false;
            }
            else if (zoomBtnViewedSelectionIndex == 1)
            {
                ZoomY.Visibility = System.Windows.Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = true;
            }
            else
            {
                ZoomBoth.Visibility = System.Windows.Visibility.Visible;
                LeftBtn.IsEnabled = false;
                RightBtn.IsEnabled = true;
                zoomBtnViewedSelectionIndex = 0;
            }
        }

        private void RightBtn_Click(object sender, RoutedEventArgs e)
        {
            zoomBtnViewedSelectionIndex++;
            ZoomBoth.Visibility = System.Windows.Visibility.Collapsed;
            ZoomY.Visibility = System.Windows.Visibility.Collapsed;
            ZoomX.Visibility = System.Windows.Visibility.Collapsed;

            // Starting from 1, the increment lands on 2 and reaches the else branch; any value
            // above 2 is clamped to 2 there, with the right arrow disabled.
            if (zoomBtnViewedSelectionIndex == 0)
            {
                ZoomBoth.Visibility = System.Windows.Visibility.Visible;
                LeftBtn.IsEnabled = false;
                RightBtn.IsEnabled = true;
            }
            else if (zoomBtnViewedSelectionIndex == 1)
            {
                ZoomY.Visibility = System.Windows.Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = true;
            }
            else
            {
                ZoomX.Visibility = System.Windows.Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = false;
                zoomBtnViewedSelectionIndex = 2;
            }
        }

        private void SetControlPriorities()
        {
        }

        /// <summary>
        /// Groups are shown only when the width is strictly above their threshold. For example, at
        /// 800 the four groups with thresholds 805 to 1030 collapse, while the four with 425 to 750
        /// stay visible; at exactly 805, widthOfChannel also collapses.
        /// </summary>
        private const int width1 = 1030;
        private const int width2 = 895;
        private const int width3 = 850;
        private const int width4 = 805;
        private const int width5A = 750;
        private const int width5B = 705;
        private const int width6 = 615;
        private const int width7 = 425;

        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the new size carried by the event rather than reading ActualWidth.
            SetForNewWidth(e.NewSize.Width);
        }

        /// <summary>
        /// Each group is evaluated on its own every time, so widening the control brings collapsed
        /// groups back.
        /// </summary>
        private void SetForNewWidth(double newWidth)
        {
            ImagingControls.Visibility = (newWidth > width1) ? Visibility.Visible : Visibility.Collapsed;
            Operation.Visibility = (newWidth > width2) ? Visibility.Visible : Visibility.Collapsed;
            AllZoomControls.Visibility = (newWidth > width3) ? Visibility.Visible : Visibility.Collapsed;
            widthOfChannel.Visibility = (newWidth > width4) ? Visibility.Visible : Visibility.Collapsed;
            CursorControls.Visibility = (newWidth > width5A) ? Visibility.Visible : Visibility.Collapsed;
            TriggeringControls.Visibility = (newWidth > width5B) ? Visibility.Visible : Visibility.Collapsed;
            ZoomingControls.Visibility = (newWidth > width6) ? Visibility.Visible : Visibility.Collapsed;
            SoftwareOpener.Visibility = (newWidth > width7) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
