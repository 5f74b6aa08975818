/*
 * Recolors the application's plot scopes and data channels from the current ThemeManager colors,
 * using the main view model that was read once when the object was built. ChangeTheme,
 * SetPrintTheme and RevertPrintTheme each run the shared AdjustScopeColors pass over the same four
 * scopes and pass the theme's text color to the analysis manager. They differ in how they color
 * the channels. SetPrintTheme saves each channel's brush in BeforePrintBrush and gives it a grey
 * shade, and RevertPrintTheme puts those saved brushes back, so it needs a prior SetPrintTheme to
 * have anything to restore.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using Ixvotix.PlotLab;
using Online.ApplicationWide;
using Online.Channels;
using SharedOnlineAndViewer.Helpers;
using SharedOnlineAndViewer.Interfaces;
using System.Reflection;
using Themes.Interfaces;
using Themes.Managers;
using System.Windows.Forms;
using Color = System.Drawing.Color;

namespace Online.ColorTheme
{
    public class ColorThemeVM : ISharedResource, IAppResourceForTheme
    {
        #region Constructor

        /// <summary>
        /// AppResources.MyMainViewModel is read only here, so if it is replaced later, this
        /// instance keeps using the old view model.
        /// </summary>
        public ColorThemeVM()
        {
            mainViewModel = AppResources.MyMainViewModel;
        }

        #endregion Constructor

        #region Methods(Public)

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public void ChangePlotSettings()
        {
        }

        /// <summary>
        /// Recolors the scopes for printing and gives the connected channels grey shades in place
        /// of their theme colors.
        /// </summary>
        public void SetPrintTheme()
        {
            Color backColor = SharedOnlineAndViewer.Helpers.ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);
            Color textColor = SharedOnlineAndViewer.Helpers.ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

            AdjustScopeColors(mainViewModel.MySharedSpatialScope.MyScope, backColor, textColor, true);
            AdjustScopeColors(mainViewModel.MySharedSpectrumScope.MyScope, backColor, textColor, false);
            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyHarmonicScope, backColor, textColor, false);
            // The single trace in the harmonic and preview scopes is set to black for print;
            // RevertPrintTheme restores it from the analysis container's saved brush.
            mainViewModel.MyAnalysisManager.MyHarmonicScope.Channels[0].Color = (Color.Black);
            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyPreviewScope, backColor, textColor, false);
            mainViewModel.MyAnalysisManager.MyPreviewScope.Channels[0].Color =(Color.Black);

            mainViewModel.MyAnalysisManager.SetColors(textColor);

            #region GreyScale Print
            int count = mainViewModel.MyChannelManager.ConnectedChannels.Count;
            int step = 150;
            int startVal = 0;
            // The 150-wide grey range is split evenly with integer division: 4 channels give a
            // step of 50 and shades 0, 50, 100 and 150. One channel keeps step 150 but only uses
            // 0. With more than 151 channels the step becomes 0 and every channel gets shade 0.
            if (count > 1) { step /= (count - 1); }
            for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                // The current brush is saved before the grey TempColor is set, so that
                // RevertPrintTheme can restore it.
                mainViewModel.MyChannelManager.ConnectedChannels[i].BeforePrintBrush = mainViewModel.MyChannelManager.ConnectedChannels[i].AssignedBrush;
                mainViewModel.MyChannelManager.ConnectedChannels[i].TempColor = SharedOnlineAndViewer.Helpers.ColorConverters.GetGreyScaleMediaColor(startVal);
                startVal += step;
            }

            #endregion GreyScale Print
        }

        /// <summary>
        /// Reapplies the screen theme after printing and restores the trace and channel colors
        /// saved by SetPrintTheme.
        /// </summary>
        public void RevertPrintTheme()
        {
            Color backColor = SharedOnlineAndViewer.Helpers.ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);
            Color textColor = SharedOnlineAndViewer.Helpers.ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

            AdjustScopeColors(mainViewModel.MySharedSpatialScope.MyScope, backColor, textColor, true);
            AdjustScopeColors(mainViewModel.MySharedSpectrumScope.MyScope, backColor, textColor, false);
            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyHarmonicScope, backColor, textColor, false);
            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyPreviewScope, backColor, textColor, false);

            mainViewModel.MyAnalysisManager.SetColors(textColor);

            try
            {
                // The harmonic and preview traces are only restored when the analysis container is
                // a Channel that holds a saved brush, because that brush is the source of their
                // color.
                if (mainViewModel.MyAnalysisManager.Container != null &&
                    mainViewModel
                        .MyAnalysisManager
                        .Container is Channel &&
                    (mainViewModel.MyAnalysisManager.Container as Channel).BeforePrintBrush != null)
                {
                    mainViewModel.MyAnalysisManager.MyHarmonicScope.Channels[0].Color =
                        SharedOnlineAndViewer.Helpers.ColorConverters.GetColor((
                            mainViewModel.MyAnalysisManager.Container as Channel).BeforePrintBrush.Color);
                    mainViewModel.MyAnalysisManager.MyPreviewScope.Channels[0].Color =
                        SharedOnlineAndViewer.Helpers.ColorConverters.GetColor((
                            mainViewModel.MyAnalysisManager.Container as Channel).BeforePrintBrush.Color);
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged and does not stop the channel brushes below from being
                // restored.
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

            for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                // Channels with no saved brush are skipped, for example channels connected after
                // SetPrintTheme ran, so their current brush stays as it is.
                if (mainViewModel.MyChannelManager.ConnectedChannels[i].BeforePrintBrush == null) continue;
                mainViewModel.MyChannelManager.ConnectedChannels[i].AssignedBrush = mainViewModel.MyChannelManager.ConnectedChannels[i].BeforePrintBrush;
            }
        }

        /// <summary>
        /// Reassigns every connected channel's brush and waveform color from the theme palette,
        /// holding the shared change lock so that no other code holding that lock runs in between.
        /// </summary>
        public void ChangeTheme()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                Color backColor = SharedOnlineAndViewer.Helpers.ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);
                Color textColor = SharedOnlineAndViewer.Helpers.ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

                AdjustScopeColors(mainViewModel.MySharedSpatialScope.MyScope, backColor, textColor, true);
                AdjustScopeColors(mainViewModel.MySharedSpectrumScope.MyScope, backColor, textColor, false);
                AdjustScopeColors(mainViewModel.MyAnalysisManager.MyHarmonicScope, backColor, textColor, false);
                AdjustScopeColors(mainViewModel.MyAnalysisManager.MyPreviewScope, backColor, textColor, false);

                mainViewModel.MyAnalysisManager.SetColors(textColor);

                SolidColorBrush brush = null;
                Color mycolor = default(Color);
                // Previous palette assignments are cleared before the loop, so each channel's
                // ColorIndex is resolved again against a fresh state.
                ThemeManager.Instance.ClearAssignedAll();
                for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
                {
                    // Each channel's ColorIndex gives both a WPF brush for AssignedBrush and a
                    // drawing color for MyColorForWF.
                    ThemeManager.Instance.GetColor(
                        out brush,
                        out mycolor,
                        mainViewModel.MyChannelManager.ConnectedChannels[i].ColorIndex);

                    mainViewModel.MyChannelManager.ConnectedChannels[i].AssignedBrush = brush;
                    mainViewModel.MyChannelManager.ConnectedChannels[i].MyColorForWF = mycolor;
                }
            }
        }

        /// <summary>
        /// Applies the given back and text colors to the scope and its child controls, then sets
        /// cursor and grid-line colors from the theme. Unlike the two-argument overload, it leaves
        /// the zero-line pens unchanged.
        /// </summary>
        public void AdjustScopeColors(Scope s, Color backColor, Color textColor, bool isSpatial)
        {
            s.BackColor = backColor;
            for (int k = 0; k < s.Controls.Count; k++)
            {
                s.Controls[k].ForeColor = textColor;
                s.Controls[k].BackColor = backColor;
            }

            for (int i = 0; i < s.Cursors.Count; i++)
            {
                // In a spatial scope, the first cursor (index 0) takes the trigger color and all
                // the others take the cursor color.
                if (isSpatial && i < 1)
                    s.Cursors[i].Color = ThemeManager.Instance.TriggerColor;
                else
                    s.Cursors[i].Color = ThemeManager.Instance.CursorColor;
            }

            s.XAxis.DataView.Lines.Pen.Color = ThemeManager.Instance.GridLinesColor;
            s.YAxis.DataView.Lines.Pen.Color = ThemeManager.Instance.GridLinesColor;
        }

        /// <summary>
        /// Reads the back and text colors from the theme itself, then does the same work as the
        /// four-argument overload and also colors both zero lines with the grid-line color.
        /// </summary>
        public void AdjustScopeColors(Scope s, bool isSpatial)
        {
            Color backColor = ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);
            Color textColor = ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

            s.BackColor = backColor;
            for (int i = 0; i < s.Controls.Count; i++)
            {
                s.Controls[i].ForeColor = textColor;
                s.Controls[i].BackColor = backColor;
            }


            for (int i = 0; i < s.Cursors.Count; i++)
            {
                if (isSpatial && i < 1)
                    s.Cursors[i].Color = ThemeManager.Instance.TriggerColor;
                else
                    s.Cursors[i].Color = ThemeManager.Instance.CursorColor;
            }

            s.XAxis.DataView.Lines.Pen.Color = ThemeManager.Instance.GridLinesColor;
            s.YAxis.DataView.Lines.Pen.Color = ThemeManager.Instance.GridLinesColor;

            s.XAxis.DataView.ZeroLine.Pen.Color = ThemeManager.Instance.GridLinesColor;
            s.YAxis.DataView.ZeroLine.Pen.Color = ThemeManager.Instance.GridLinesColor;
        }

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public void ChangeTableSettings()
        {
        }

        #endregion Methods(Public)

        #region Fields

        /// <summary>
        /// The main view model, set once by the constructor; it supplies the scopes, the analysis
        /// manager and the channel manager used by every method.
        /// </summary>
        private MainViewModelMulti mainViewModel;

        #endregion Fields
    }
}
