/*
 * Static holder that creates one instance of each application command once, at type
 * initialization, and exposes it through a getter-only property. The fields are readonly and there
 * are no setters, so every caller gets the same object on each read. A CanExecuteChanged raised on
 * that object therefore reaches all subscribers. Property names do not always match the class:
 * SaveVisualCmd returns a SaveCommand, PrintVisualCmd a PrintCommand. Similar names can hide
 * different behaviour, as noted on the entries below.
 */
using System.Windows;
using System.Windows.Input;
using Online.ApplicationWide;
using Online.Channels;
using Online.Operations;
using Online.Singleton;

namespace Online.Helpers
{
    /// <summary>
    /// Static, so it cannot be instantiated. Every instance it holds lives as long as the
    /// application domain and is never recreated.
    /// </summary>
    public static class Commands
    {
        #region Static ICommand Elements             
        /// <summary>
        /// Closes the main window through AppResources unless IsAppClosing is set.
        /// </summary>
        private static readonly ApplicationCloseCommand appCloseCmd = new ApplicationCloseCommand();
        public static ApplicationCloseCommand ApplicationCloseCmd
        {
            get { return appCloseCmd; }
        }
        /// <summary>
        /// SaveCommand does not save; it only sets IsSaveOpen on MainPlotterControls.
        /// </summary>
        private static readonly SaveCommand saveCmd = new SaveCommand();
        public static SaveCommand SaveVisualCmd
        {
            get { return saveCmd; }
        }
        /// <summary>
        /// SaveToClipBoardCommand only sets IsCopyOpen on MainPlotterControls, whereas
        /// SaveVisualToClipBoardColoredCmd starts a copy directly.
        /// </summary>
        private static readonly SaveToClipBoardCommand saveVisualToClipBoardCmd = new SaveToClipBoardCommand();
        public static SaveToClipBoardCommand SaveVisualToClipBoardCmd
        {
            get { return saveVisualToClipBoardCmd; }
        }
        /// <summary>
        /// PrintCommand only sets IsPrintOpen on MainPlotterControls.
        /// </summary>
        private static readonly PrintCommand printCmd = new PrintCommand();
        public static PrintCommand PrintVisualCmd
        {
            get { return printCmd; }
        }
        /// <summary>
        /// Starts a colored save at once through VisualSaverAndPrinter.ColoredUIAsync with
        /// Mode.Save; it is skipped while the application is closing.
        /// </summary>
        private static readonly SaveColoredCommand saveColoredCmd = new SaveColoredCommand();
        public static SaveColoredCommand SaveColoredVisualCmd
        {
            get { return saveColoredCmd; }
        }
        /// <summary>
        /// Same path as SaveColoredVisualCmd but with Mode.Copy, and also skipped while the
        /// application is closing.
        /// </summary>
        private static readonly SaveToClipBoardColoredCommand saveVisualToClipBoardColoredCmd = new SaveToClipBoardColoredCommand();
        public static SaveToClipBoardColoredCommand SaveVisualToClipBoardColoredCmd
        {
            get { return saveVisualToClipBoardColoredCmd; }
        }
        private static readonly PrintColoredCommand printColoredCmd = new PrintColoredCommand();
        public static PrintColoredCommand PrintVisualColoredCmd
        {
            get { return printColoredCmd; }
        }
        private static readonly SelectNoZoomCommand selectNoZoomCmd = new SelectNoZoomCommand();
        public static SelectNoZoomCommand SelectNoZoomCmd
        {
            get { return selectNoZoomCmd; }
        }
        private static readonly SaveBWCommand saveBWCmd = new SaveBWCommand();
        public static SaveBWCommand SaveBWVisualCmd
        {
            get { return saveBWCmd; }
        }
        private static readonly SaveToClipBoardBWCommand saveVisualToClipBoardBWCmd = new SaveToClipBoardBWCommand();
        public static SaveToClipBoardBWCommand SaveVisualToClipBoardBWCmd
        {
            get { return saveVisualToClipBoardBWCmd; }
        }
        private static readonly PrintBWCommand printBWCmd = new PrintBWCommand();
        public static PrintBWCommand PrintVisualBWCmd
        {
            get { return printBWCmd; }
        }
        private static readonly GeneralSettingsCommand generalSettingsCmd = new GeneralSettingsCommand();
        public static GeneralSettingsCommand GeneralSettingsCmd
        {
            get { return generalSettingsCmd; }
        }
        private static readonly LogSettingsCommand logSettingsCmd = new LogSettingsCommand();
        public static LogSettingsCommand LogSettingsCmd
        {
            get { return logSettingsCmd; }
        }
        private static readonly PlotSettingsCommand plotSettingsCmd = new PlotSettingsCommand();
        public static PlotSettingsCommand PlotSettingsCmd
        {
            get { return plotSettingsCmd; }
        }
        private static readonly TableSettingsCommand tableSettingsCmd = new TableSettingsCommand();
        public static TableSettingsCommand TableSettingsCmd
        {
            get { return tableSettingsCmd; }
        }
        private static readonly ResolveOperationsCommand resolveOperationsCmd = new ResolveOperationsCommand();
        public static ResolveOperationsCommand ResolveOperationsCmd
        {
            get { return resolveOperationsCmd; }
        }
        private static readonly HardwareSettingsCommand hardwareSettingsCmd = new HardwareSettingsCommand();
        public static HardwareSettingsCommand HardwareSettingsCmd
        {
            get { return hardwareSettingsCmd; }
        }
        private static readonly ConnectCommand connectCmd = new ConnectCommand();
        public static ConnectCommand ConnectCmd
        {
            get { return connectCmd; }
        }
        private static readonly DisconnectCommand disconnectCmd = new DisconnectCommand();
        public static DisconnectCommand DisconnectCmd
        {
            get { return disconnectCmd; }
        }
        private static readonly ViewHelpCommand viewHelpCmd = new ViewHelpCommand();
        public static ViewHelpCommand ViewHelpCmd
        {
            get { return viewHelpCmd; }
        }
        private static readonly AboutSoldalinCommand aboutSoldalinCmd = new AboutSoldalinCommand();
        public static AboutSoldalinCommand AboutSoldalinCmd
        {
            get { return aboutSoldalinCmd; }
        }
        private static readonly RequestSupportCommand requestSupportCmd = new RequestSupportCommand();
        public static RequestSupportCommand RequestSupportCmd
        {
            get { return requestSupportCmd; }
        }
        private static readonly VisitWebsiteCommand visitWebsiteCmd = new VisitWebsiteCommand();
        public static VisitWebsiteCommand VisitWebsiteCmd
        {
            get { return visitWebsiteCmd; }
        }
        private static readonly SoftwareUpdateCommand softwareUpdateCmd = new SoftwareUpdateCommand();
        public static SoftwareUpdateCommand SoftwareUpdateCmd
        {
            get { return softwareUpdateCmd; }
        }
        private static readonly OpenFirmwareUpdateWindowCommand openFirmwareUpdateWindowCmd = new OpenFirmwareUpdateWindowCommand();
        public static OpenFirmwareUpdateWindowCommand OpenFirmwareUpdateWindowCmd
        {
            get { return openFirmwareUpdateWindowCmd; }
        }
        private static readonly OpenDeviceDetailedSettingWindowCommand openDeviceDetailedSettingWindowCmd = new OpenDeviceDetailedSettingWindowCommand();
        public static OpenDeviceDetailedSettingWindowCommand OpenDeviceDetailedSettingWindowCmd
        {
            get { return openDeviceDetailedSettingWindowCmd; }
        }
        private static readonly OpenChannelDetailedSettingWindowCommand openChannelDetailedSettingWindowCmd = new OpenChannelDetailedSettingWindowCommand();
        public static OpenChannelDetailedSettingWindowCommand OpenChannelDetailedSettingWindowCmd
        {
            get { return openChannelDetailedSettingWindowCmd; }
        }
        private static readonly SwitchZoomModeCommand switchZoomModeCmd = new SwitchZoomModeCommand();
        public static SwitchZoomModeCommand SwitchZoomModeCmd
        {
            get { return switchZoomModeCmd; }
        }
        private static readonly ResetLastZoomCommand resetLastZoomCmd = new ResetLastZoomCommand();
        public static ResetLastZoomCommand ResetLastZoomCmd
        {
            get { return resetLastZoomCmd; }
        }
        private static readonly ResetAllZoomCommand resetAllZoomCmd = new ResetAllZoomCommand();
        public static ResetAllZoomCommand ResetAllZoomCmd
        {
            get { return resetAllZoomCmd; }
        }
        /// <summary>
        /// An AutosetCommand instance of its own, separate from the AutoSetCmd that AutoSetManager2
        /// builds for itself.
        /// </summary>
        private static readonly AutosetCommand autosetCmd = new AutosetCommand();
        public static AutosetCommand AutosetCmd
        {
            get { return autosetCmd; }
        }
        private static readonly TogglePlayPauseCommand togglePlayPauseCmd = new TogglePlayPauseCommand();
        public static TogglePlayPauseCommand TogglePlayPauseCmd
        {
            get { return togglePlayPauseCmd; }
        }
        private static readonly ToggleMeasurementCommand toggleMeasurementCmd = new ToggleMeasurementCommand();
        public static ToggleMeasurementCommand ToggleMeasurementCmd
        {
            get { return toggleMeasurementCmd; }
        }
        private static readonly ToggleStartStopCommand toggleStartStopCmd = new ToggleStartStopCommand();
        public static ToggleStartStopCommand ToggleStartStopCmd
        {
            get { return toggleStartStopCmd; }
        }
        private static readonly RemoveOffsetCommand removeOffsetCmd = new RemoveOffsetCommand();
        public static RemoveOffsetCommand RemoveOffsetCmd
        {
            get { return removeOffsetCmd; }
        }
        #endregion
    }
}
