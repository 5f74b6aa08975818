/*
 * Applies the current ThemeManager colors to the application's plot scopes and connected channels.
 * SetPrintTheme, RevertPrintTheme and ChangeTheme each read the back and text brushes, convert
 * them to System.Drawing colors and pass them through AdjustScopeColors for the spatial, spectrum,
 * harmonic and preview scopes. Each then hands the text color to the analysis manager.
 * SetPrintTheme saves each channel's AssignedBrush into BeforePrintBrush and gives it a grey
 * TempColor. RevertPrintTheme copies BeforePrintBrush back, so it depends on SetPrintTheme having
 * run first. ChangeTheme, under a shared lock, reassigns every channel's brush from the theme
 * palette.
 */
using norleZo.ApplicationWide;
using Ixvotix.PlotLab;
using SharedOnlineAndViewer.Helpers;
using System;
using System.Windows;
using System.Windows.Forms;
using GeneralItems.FlagsAndLocks;
using GeneralItems.Classes;
using System.Reflection;
using Themes.Managers;
using Themes.Interfaces;
using System.Drawing;

namespace norleZo.ColorTheme
{
    public class ColorThemeVM : SharedOnlineAndViewer.Interfaces.ISharedResource, IAppResourceForTheme
    {
        /// <summary>
        /// Every method reaches the scopes and channels through this view model, taken once from
        /// AppResources.MyMainViewModel in the constructor, so that resource must be set before the
        /// first instance is created.
        /// </summary>
        MainViewModelMulti mainViewModel;

        public ColorThemeVM()
        {
            mainViewModel = AppResources.MyMainViewModel;
        }

        #region IColorTheme Members

        /// <summary>
        /// Interface member with an empty body, so calling it has no effect.
        /// </summary>
        public void ChangePlotSettings()
        {

        }


        public void SetPrintTheme()
        {
            Color BackColor = ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);

            Color TextColor = ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

            AdjustScopeColors(mainViewModel.MySharedSpatialScope.MyScope, BackColor, TextColor, true);

            AdjustScopeColors(mainViewModel.MySharedSpectrumScope.MyScope, BackColor, TextColor, false);

            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyHarmonicScope, BackColor, TextColor, false);
            // After styling, the harmonic and preview scopes' first trace is forced to black for
            // printing, so each scope must hold at least one channel.
            mainViewModel.MyAnalysisManager.MyHarmonicScope.Channels[0].Color = System.Drawing.Color.Black;

            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyPreviewScope, BackColor, TextColor, false);
            mainViewModel.MyAnalysisManager.MyPreviewScope.Channels[0].Color = System.Drawing.Color.Black;


            mainViewModel.MyAnalysisManager.SetColors(TextColor);

           

            

            // Greys are spread evenly from 0 to 150 using integer division by Count-1. For 4
            // channels Difference is 150/3=50, giving 0, 50, 100 and 150; for 7 channels it is 25.
            // A single channel gets 0, and with none the loop does not run.
            int Count = mainViewModel.MyChannelManager.ConnectedChannels.Count;
            int Difference = 150;
            int InitialColor = 0;
            if (Count > 1)
            {
                Difference = Difference / (Count - 1);
            }
            for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                // The current brush is saved here so that RevertPrintTheme can restore it.
                // AssignedBrush itself is not changed; only TempColor receives the grey.
                mainViewModel.MyChannelManager.ConnectedChannels[i].BeforePrintBrush = mainViewModel.MyChannelManager.ConnectedChannels[i].AssignedBrush;

                mainViewModel.MyChannelManager.ConnectedChannels[i].TempColor = ColorConverters.GetGreyScaleMediaColor(InitialColor);
                InitialColor += Difference;
            }
        }


        public void RevertPrintTheme()
        {
            Color BackColor = ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);

            Color TextColor = ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

            AdjustScopeColors(mainViewModel.MySharedSpatialScope.MyScope, BackColor, TextColor, true);

            AdjustScopeColors(mainViewModel.MySharedSpectrumScope.MyScope, BackColor, TextColor, false);

            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyHarmonicScope, BackColor, TextColor, false);

            AdjustScopeColors(mainViewModel.MyAnalysisManager.MyPreviewScope, BackColor, TextColor, false);
            mainViewModel.MyAnalysisManager.SetColors(TextColor);

            // The analysis traces get back the saved brush of the channel held in the analysis
            // manager's Container, but only when that is a Channel with a BeforePrintBrush. Any
            // exception is logged to ErrorFileStream and does not stop the per-channel restore
            // below.
            try
            {
                if (mainViewModel.MyAnalysisManager.Container != null && (mainViewModel.MyAnalysisManager.Container is norleZo.Channels.Channel)
                    && (((mainViewModel.MyAnalysisManager.Container as norleZo.Channels.Channel)).BeforePrintBrush != null))
                {
                    mainViewModel.MyAnalysisManager.MyHarmonicScope.Channels[0].Color = ColorConverters.GetColor(
                                                        ((mainViewModel.MyAnalysisManager.Container as norleZo.Channels.Channel)).BeforePrintBrush.Color);
                    mainViewModel.MyAnalysisManager.MyPreviewScope.Channels[0].Color = ColorConverters.GetColor(
                                                        ((mainViewModel.MyAnalysisManager.Container as norleZo.Channels.Channel)).BeforePrintBrush.Color);
                }
            }
            catch(Exception x)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, x);
            }

            for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                // Channels whose BeforePrintBrush is null keep their current AssignedBrush.
                if (mainViewModel.MyChannelManager.ConnectedChannels[i].BeforePrintBrush != null)
                    mainViewModel.MyChannelManager.ConnectedChannels[i].AssignedBrush = mainViewModel.MyChannelManager.ConnectedChannels[i].BeforePrintBrush;

            }
        }

        public void ChangeTheme()
        {
            // The whole restyle runs inside BasicFlagsAndLocks.LockChanges, so it is serialised
            // with any other code that takes the same lock.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                Color BackColor = ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);

                Color TextColor = ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

                AdjustScopeColors(mainViewModel.MySharedSpatialScope.MyScope, BackColor, TextColor, true);

                AdjustScopeColors(mainViewModel.MySharedSpectrumScope.MyScope, BackColor, TextColor, false);

                AdjustScopeColors(mainViewModel.MyAnalysisManager.MyHarmonicScope, BackColor, TextColor, false);
                AdjustScopeColors(mainViewModel.MyAnalysisManager.MyPreviewScope, BackColor, TextColor, false);


                mainViewModel.MyAnalysisManager.SetColors(TextColor);
                
                

                int InitialColor = 0;
                // All palette assignments are cleared first. Each channel then gets the palette
                // entry for its ColorIndex, as a WPF brush for AssignedBrush and as a
                // System.Drawing color for MyColorForWF.
                ThemeManager.Instance.ClearAssignedAll();
                for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
                {
                    System.Windows.Media.SolidColorBrush AvailableBrush;
                    System.Drawing.Color MyColorForWF;
                    ThemeManager.Instance.GetColor(out AvailableBrush, out MyColorForWF, mainViewModel.MyChannelManager.ConnectedChannels[i].ColorIndex);

                    mainViewModel.MyChannelManager.ConnectedChannels[i].AssignedBrush = AvailableBrush;

                    mainViewModel.MyChannelManager.ConnectedChannels[i].MyColorForWF = MyColorForWF;
                    InitialColor += 2;
                }
            }

        }

        /// <summary>
        /// Sets the scope and each child control to the given back color, with the text color as
        /// fore color, and paints both axes' grid lines in GridLinesColor. On a spatial scope only
        /// cursor 0 gets TriggerColor and the rest get CursorColor; for example, three cursors
        /// become trigger, cursor, cursor. Zero lines are left unchanged.
        /// </summary>
        public void AdjustScopeColors(Scope s, System.Drawing.Color backColor, System.Drawing.Color textColor, Boolean isSpatial)
        {
            s.BackColor = backColor;

            for (int i = 0; i < s.Controls.Count; i++)
            {
                s.Controls[i].ForeColor = textColor;
                s.Controls[i].BackColor = backColor;
            }

            for (int i = 0; i < s.Cursors.Count; i++)
            {
                if (isSpatial && (i < 1))
                    s.Cursors[i].Color = ThemeManager.Instance.TriggerColor;
                else
                    s.Cursors[i].Color = ThemeManager.Instance.CursorColor;
            }

            s.XAxis.DataView.Lines.Pen.Color = ThemeManager.Instance.GridLinesColor;
            s.YAxis.DataView.Lines.Pen.Color = ThemeManager.Instance.GridLinesColor;
        }


        /// <summary>
        /// Unlike the four-argument overload, this one reads the back and text colors from
        /// ThemeManager itself and also colors both axes' zero lines in GridLinesColor.
        /// </summary>
        public void AdjustScopeColors(Scope s, bool isSpatial)
        {
            System.Drawing.Color backColor = ColorConverters.GetColor(ThemeManager.Instance.BackBrush.Color);

            System.Drawing.Color textColor = ColorConverters.GetColor(ThemeManager.Instance.TextBrush.Color);

            s.BackColor = backColor;

            for (int i = 0; i < s.Controls.Count; i++)
            {
                s.Controls[i].ForeColor = textColor;
                s.Controls[i].BackColor = backColor;
            }

            for (int i = 0; i < s.Cursors.Count; i++)
            {
                if (isSpatial && (i < 1))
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
        /// Interface member with an empty body, so calling it has no effect.
        /// </summary>
        public void ChangeTableSettings()
        {

        }

        #endregion
    }
}
