/*
 * Code-behind for a toolbar user control. One click handler reads an installation folder from the
 * 32-bit registry view of the local machine and starts the executable found there, showing a modal
 * message when it cannot. Two arrow handlers step an index between 0 and 2, show exactly one of
 * three zoom panels and enable the arrows by position. A size-changed handler compares the new
 * width with eight descending thresholds and collapses more control groups the narrower the
 * control becomes.
 */
using norleZo.ViewControllers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using GeneralItems.Classes;
using Microsoft.Win32;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for ToolBarView4.xaml
    /// </summary>
    public partial class ToolBarView4 : UserControl
    {
        /// <summary>
        /// Hide thresholds, widest first: a group is collapsed when the width is at or below its
        /// value and shown above it. At a width of 700, the imaging, operation and all-zoom groups
        /// are hidden, since 700 is at most 900, 765 and 720; the rest stay visible because 700
        /// exceeds 675.
        /// </summary>
        private const int width1 = 900;
        private const int width2 = 765;
        private const int width3 = 720;
        private const int width4 = 675;
        private const int width5A = 630;
        private const int width5B = 585;
        private const int width6 = 495;
        private const int width7 = 290;

        /// <summary>
        /// Use for Zoom Control. Tells index position of button view.
        /// </summary>
        [NonSerialized]
        int zoomBtnViewedSelectionIndex = 0;

        public ToolBarView4()
        {
            InitializeComponent();
            
        }

        #region All Open Software
        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set only after the process starts; a missing key, value or file leaves it false
                // and leads to the not-installed message.
                bool wasOpenSuccess = false;
                string keyPath = string.Format(@"SOFTWARE\Soldalin Technologies\intelliSENS Analysis");

                // Opens the 32-bit registry view explicitly, so the key is read from the same
                // place whatever the bitness of the process. OpenSubKey returns null when the key
                // is missing, which is checked below.
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey softwarePath = hklm.OpenSubKey(keyPath))
                    {
                        if (softwarePath != null)
                        {
                            // GetValue returns null when the value is absent, and a value of
                            // another registry type fails the string test.
                            object pgfValue = softwarePath.GetValue("Installation Path");
                            if(pgfValue != null && pgfValue is string)
                            {
                                string pgfDirectoryPath = (string)pgfValue;
                                // The executable name is joined to the stored folder with a
                                // backslash, and File.Exists skips the launch when the file is not
                                // there.
                                string fullPath = pgfDirectoryPath + @"\intelliSENS Analysis.exe";

                                if(System.IO.File.Exists(fullPath))
                                {
                                    System.Diagnostics.Process pgfProcess = new System.Diagnostics.Process();
                                    pgfProcess.StartInfo.FileName = fullPath;
                                    pgfProcess.Start();
                                    wasOpenSuccess = true;
                                }
                            }
                        }
                    }
                }

                if(!wasOpenSuccess)
                {
                    UIResponseBasic.DisplayModalMessageSameThread(new WPFMessageBoxViewModel("Application Missing", "intelliSENS Analysis is not installed on this machine", MessageBoxButton.OK));
                }
            }
            catch(Exception ex)
            {
                // Any exception from the lookup or the process start is logged with the class and
                // method names, then shown with its message.
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                UIResponseBasic.DisplayModalMessageSameThread(new
                     WPFMessageBoxViewModel("Error Opening Viewer Software", ex.Message, MessageBoxButton.OK));
            }
            

        }
        #endregion

        #region Zoom Buttons
        /// <summary>
        /// Index 0 shows ZoomBoth, 1 shows ZoomY and 2 shows ZoomX. All three panels are collapsed
        /// first, so exactly one ends up visible. The else branch also catches values below 0, pins
        /// the index to 0 and disables the left arrow. Starting from 2, a click gives 1: ZoomY with
        /// both arrows enabled.
        /// </summary>
        private void LeftBtn_Click(object sender, RoutedEventArgs e)
        {
            zoomBtnViewedSelectionIndex--;
            ZoomBoth.Visibility = Visibility.Collapsed;
            ZoomY.Visibility = Visibility.Collapsed;
            ZoomX.Visibility = Visibility.Collapsed;

            if(zoomBtnViewedSelectionIndex == 2)
            {
                ZoomX.Visibility = Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = false;
            }
            else if(zoomBtnViewedSelectionIndex == 1)
            {
                ZoomY.Visibility = Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = true;
            }
            else
            {
                ZoomBoth.Visibility = Visibility.Visible;
                LeftBtn.IsEnabled = false;
                RightBtn.IsEnabled = true;
                zoomBtnViewedSelectionIndex = 0;
            }
        }

        /// <summary>
        /// Mirrors LeftBtn_Click. Here the else branch catches 2 and above, pins the index at 2 and
        /// disables the right arrow. Starting from 0, a click gives 1 and shows ZoomY.
        /// </summary>
        private void RightBtn_Click(object sender, RoutedEventArgs e)
        {
            zoomBtnViewedSelectionIndex++;
            ZoomBoth.Visibility = Visibility.Collapsed;
            ZoomY.Visibility = Visibility.Collapsed;
            ZoomX.Visibility = Visibility.Collapsed;

            if (zoomBtnViewedSelectionIndex == 0)
            {
                ZoomBoth.Visibility = Visibility.Visible;
                LeftBtn.IsEnabled = false;
                RightBtn.IsEnabled = true;
            }
            else if (zoomBtnViewedSelectionIndex == 1)
            {
                ZoomY.Visibility = Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = true;
            }
            else
            {
                ZoomX.Visibility = Visibility.Visible;
                LeftBtn.IsEnabled = true;
                RightBtn.IsEnabled = false;
                zoomBtnViewedSelectionIndex = 2;
            }
        }
        #endregion

        private void SetControlPriorities()
        {
        }

        #region Auto Hide Controls
        /// <summary>
        /// Takes the width from the event's new size rather than from ActualWidth.
        /// </summary>
        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetForNewWidth(e.NewSize.Width);
        }

        /// <summary>
        /// Each check sets both states, so growing the control restores groups hidden earlier, and
        /// the checks are independent, so their order has no effect. A width of 450 hides every
        /// group except SoftwareOpener, which disappears only at 290 or less.
        /// </summary>
        private void SetForNewWidth(double newWidth)
        {
            if(newWidth <= width1)
            {
                //the image function is hidden
                ImagingControls.Visibility = Visibility.Collapsed;
            }
            else
            {
                ImagingControls.Visibility = Visibility.Visible;
            }

            if (newWidth <= width2)
            {
                //the headview is hidden
                Operation.Visibility = Visibility.Collapsed;
            }
            else
            {
                Operation.Visibility = Visibility.Visible;
            }

            if (newWidth <= width3)
            {
                //zooming controls are hidden
                AllZoomControls.Visibility = Visibility.Collapsed;
            }
            else
            {
                AllZoomControls.Visibility = Visibility.Visible;
            }

            if (newWidth <= width4)
            {
                //the 1/2 second width button is hidden
                widthOfChannel.Visibility = Visibility.Collapsed;
            }
            else
            {
                widthOfChannel.Visibility = Visibility.Visible;
            }

            if(newWidth <= width5A)
            {
                CursorControls.Visibility = Visibility.Collapsed;
            }
            else
            {
                CursorControls.Visibility = Visibility.Visible;

            }

            if(newWidth <= width5B)
            {
                TriggeringControls.Visibility = Visibility.Collapsed;
            }
            else
            {
                TriggeringControls.Visibility = Visibility.Visible;
            }

            if(newWidth <= width6)
            {
                ZoomingControls.Visibility = Visibility.Collapsed;
            }
            else
            {
                ZoomingControls.Visibility = Visibility.Visible;
            }

            if(newWidth <= width7)
            {
                SoftwareOpener.Visibility = Visibility.Collapsed;
            }
            else
            {
                SoftwareOpener.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
