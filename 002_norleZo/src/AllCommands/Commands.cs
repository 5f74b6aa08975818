/*
 * Holds one shared instance of each application command in static read-only fields and hands them
 * out through get-only static properties, so every binding or caller gets the same object. Because
 * of that, calling OnCanExecuteChanged on an instance taken from here reaches every control bound
 * to it. The type initializer creates all the fields together the first time any member of the
 * class is used, so reading one property builds every command. Several property names differ from
 * their field names, so look up the getter before renaming either.
 */
namespace norleZo.AllCommands
{
    /// <summary>
    /// Has no instance state, and nothing can replace a stored command, so a reference taken once
    /// stays valid for the life of the process.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Initializers run in the order written. If any command constructor throws, the whole
        /// class fails with TypeInitializationException and no property can be read.
        /// </summary>
        private static readonly AllCommands.OpenNewFileCommand openNewFileCmd = new AllCommands.OpenNewFileCommand();
        /// <summary>
        /// Exposed as ApplicationCloseCmd, not under a name that matches this field.
        /// </summary>
        private static readonly AllCommands.ApplicationCloseCommand appCloseCmd = new AllCommands.ApplicationCloseCommand();
        /// <summary>
        /// Exposed as SaveVisualCmd; the word "Visual" appears only in the property names of the
        /// save, clipboard and print group.
        /// </summary>
        private static readonly AllCommands.SaveCommand saveCmd = new AllCommands.SaveCommand();
        /// <summary>
        /// Holds a SaveToClipBoardCommand even though the field name contains "Visual"; it is read
        /// through SaveVisualToClipBoardCmd.
        /// </summary>
        private static readonly AllCommands.SaveToClipBoardCommand saveVisualToClipBoardCmd = new AllCommands.SaveToClipBoardCommand();
        /// <summary>
        /// Exposed as PrintVisualCmd.
        /// </summary>
        private static readonly AllCommands.PrintCommand printCmd = new AllCommands.PrintCommand();
        /// <summary>
        /// The colored group is exposed as SaveColoredVisualCmd, SaveVisualToClipBoardColoredCmd
        /// and PrintVisualColoredCmd.
        /// </summary>
        private static readonly AllCommands.SaveColoredCommand saveColoredCmd = new AllCommands.SaveColoredCommand();
        private static readonly AllCommands.SaveToClipBoardColoredCommand saveVisualToClipBoardColoredCmd = new AllCommands.SaveToClipBoardColoredCommand();
        private static readonly AllCommands.PrintColoredCommand printColoredCmd = new AllCommands.PrintColoredCommand();
        private static readonly AllCommands.SelectNoZoomCommand selectNoZoomCmd = new AllCommands.SelectNoZoomCommand();
        /// <summary>
        /// The black-and-white group is exposed as SaveBWVisualCmd, SaveVisualToClipBoardBWCmd and
        /// PrintVisualBWCmd, matching the colored group one for one.
        /// </summary>
        private static readonly AllCommands.SaveBWCommand saveBWCmd = new AllCommands.SaveBWCommand();
        private static readonly AllCommands.SaveToClipBoardBWCommand saveVisualToClipBoardBWCmd = new AllCommands.SaveToClipBoardBWCommand();
        private static readonly AllCommands.PrintBWCommand printBWCmd = new AllCommands.PrintBWCommand();
        /// <summary>
        /// The settings commands keep field and property names aligned apart from the letter case.
        /// </summary>
        private static readonly AllCommands.GeneralSettingsCommand generalSettingsCmd = new AllCommands.GeneralSettingsCommand();
        private static readonly AllCommands.LogSettingsCommand logSettingsCmd = new AllCommands.LogSettingsCommand();
        private static readonly AllCommands.PlotSettingsCommand plotSettingsCmd = new AllCommands.PlotSettingsCommand();
        private static readonly AllCommands.TableSettingsCommand tableSettingsCmd = new AllCommands.TableSettingsCommand();
        private static readonly AllCommands.ResolveOperationsCommand resolveOperationsCmd = new AllCommands.ResolveOperationsCommand();
        private static readonly AllCommands.HardwareSettingsCommand hardwareSettingsCmd = new AllCommands.HardwareSettingsCommand();
        /// <summary>
        /// Connect and disconnect share the application's connection manager through the main view
        /// model rather than holding state here.
        /// </summary>
        private static readonly AllCommands.ConnectCommand connectCmd = new AllCommands.ConnectCommand();
        private static readonly AllCommands.DisconnectCommand disconnectCmd = new AllCommands.DisconnectCommand();
        private static readonly AllCommands.ViewHelpCommand viewHelpCmd = new AllCommands.ViewHelpCommand();
        private static readonly AllCommands.AboutSoldalinCommand aboutSoldalinCmd = new AllCommands.AboutSoldalinCommand();
        private static readonly AllCommands.RequestSupportCommand requestSupportCmd = new AllCommands.RequestSupportCommand();
        private static readonly AllCommands.VisitWebsiteCommand visitWebsiteCmd = new AllCommands.VisitWebsiteCommand();
        private static readonly AllCommands.SoftwareUpdateCommand softwareUpdateCmd = new AllCommands.SoftwareUpdateCommand();
        /// <summary>
        /// The zoom and playback commands keep matching field and property names.
        /// </summary>
        private static readonly AllCommands.SwitchZoomModeCommand switchZoomModeCmd = new AllCommands.SwitchZoomModeCommand();
        private static readonly AllCommands.ResetLastZoomCommand resetLastZoomCmd = new AllCommands.ResetLastZoomCommand();
        private static readonly AllCommands.ResetAllZoomCommand resetAllZoomCmd = new AllCommands.ResetAllZoomCommand();
        private static readonly AllCommands.AutosetCommand autosetCmd = new AllCommands.AutosetCommand();
        private static readonly AllCommands.TogglePlayPauseCommand togglePlayPauseCmd = new AllCommands.TogglePlayPauseCommand();
        private static readonly AllCommands.ToggleMeasurementCommand toggleMeasurementCmd = new AllCommands.ToggleMeasurementCommand();
        private static readonly AllCommands.ToggleStartStopCommand toggleStartStopCmd = new AllCommands.ToggleStartStopCommand();

        /// <summary>
        /// Each getter returns the stored field and creates nothing, so repeated reads give the
        /// same reference.
        /// </summary>
        public static AllCommands.OpenNewFileCommand OpenNewFileCmd
        {
            get
            {
                return Commands.openNewFileCmd;
            }
        }

        /// <summary>
        /// Returns appCloseCmd; the short field name and the long property name refer to one
        /// object.
        /// </summary>
        public static AllCommands.ApplicationCloseCommand ApplicationCloseCmd
        {
            get
            {
                return Commands.appCloseCmd;
            }
        }

        /// <summary>
        /// Returns saveCmd, a SaveCommand, under the name SaveVisualCmd.
        /// </summary>
        public static AllCommands.SaveCommand SaveVisualCmd
        {
            get
            {
                return Commands.saveCmd;
            }
        }

        /// <summary>
        /// Returns saveVisualToClipBoardCmd, a SaveToClipBoardCommand.
        /// </summary>
        public static AllCommands.SaveToClipBoardCommand SaveVisualToClipBoardCmd
        {
            get
            {
                return Commands.saveVisualToClipBoardCmd;
            }
        }

        /// <summary>
        /// Returns printCmd, a PrintCommand, under the name PrintVisualCmd.
        /// </summary>
        public static AllCommands.PrintCommand PrintVisualCmd
        {
            get
            {
                return Commands.printCmd;
            }
        }

        /// <summary>
        /// Returns saveColoredCmd under the name SaveColoredVisualCmd; the word order differs from
        /// the BW counterpart SaveBWVisualCmd.
        /// </summary>
        public static AllCommands.SaveColoredCommand SaveColoredVisualCmd
        {
            get
            {
                return Commands.saveColoredCmd;
            }
        }

        public static AllCommands.SaveToClipBoardColoredCommand SaveVisualToClipBoardColoredCmd
        {
            get
            {
                return Commands.saveVisualToClipBoardColoredCmd;
            }
        }

        /// <summary>
        /// Returns printColoredCmd under the name PrintVisualColoredCmd.
        /// </summary>
        public static AllCommands.PrintColoredCommand PrintVisualColoredCmd
        {
            get
            {
                return Commands.printColoredCmd;
            }
        }

        public static AllCommands.SelectNoZoomCommand SelectNoZoomCmd
        {
            get
            {
                return Commands.selectNoZoomCmd;
            }
        }

        /// <summary>
        /// Returns saveBWCmd under the name SaveBWVisualCmd.
        /// </summary>
        public static AllCommands.SaveBWCommand SaveBWVisualCmd
        {
            get
            {
                return Commands.saveBWCmd;
            }
        }

        public static AllCommands.SaveToClipBoardBWCommand SaveVisualToClipBoardBWCmd
        {
            get
            {
                return Commands.saveVisualToClipBoardBWCmd;
            }
        }

        /// <summary>
        /// Returns printBWCmd under the name PrintVisualBWCmd.
        /// </summary>
        public static AllCommands.PrintBWCommand PrintVisualBWCmd
        {
            get
            {
                return Commands.printBWCmd;
            }
        }

        public static AllCommands.GeneralSettingsCommand GeneralSettingsCmd
        {
            get
            {
                return Commands.generalSettingsCmd;
            }
        }
        public static AllCommands.LogSettingsCommand LogSettingsCmd
        {
            get
            {
                return Commands.logSettingsCmd;
            }
        }
        public static AllCommands.PlotSettingsCommand PlotSettingsCmd
        {
            get
            {
                return Commands.plotSettingsCmd;
            }
        }
        public static AllCommands.TableSettingsCommand TableSettingsCmd
        {
            get
            {
                return Commands.tableSettingsCmd;
            }
        }
        public static AllCommands.ResolveOperationsCommand ResolveOperationsCmd
        {
            get
            {
                return Commands.resolveOperationsCmd;
            }
        }

        public static AllCommands.HardwareSettingsCommand HardwareSettingsCmd
        {
            get
            {
                return Commands.hardwareSettingsCmd;
            }
        }

        public static AllCommands.ConnectCommand ConnectCmd
        {
            get
            {
                return Commands.connectCmd;
            }
        }

        public static AllCommands.DisconnectCommand DisconnectCmd
        {
            get
            {
                return Commands.disconnectCmd;
            }
        }

        public static AllCommands.ViewHelpCommand ViewHelpCmd
        {
            get
            {
                return Commands.viewHelpCmd;
            }
        }

        /// <summary>
        /// Returns the AboutSoldalinCommand instance, whose Execute queues the about window on a
        /// pool task.
        /// </summary>
        public static AllCommands.AboutSoldalinCommand AboutSoldalinCmd
        {
            get
            {
                return Commands.aboutSoldalinCmd;
            }
        }

        public static AllCommands.RequestSupportCommand RequestSupportCmd
        {
            get
            {
                return Commands.requestSupportCmd;
            }
        }

        public static AllCommands.VisitWebsiteCommand VisitWebsiteCmd
        {
            get
            {
                return Commands.visitWebsiteCmd;
            }
        }

        public static AllCommands.SoftwareUpdateCommand SoftwareUpdateCmd
        {
            get
            {
                return Commands.softwareUpdateCmd;
            }
        }

        public static AllCommands.SwitchZoomModeCommand SwitchZoomModeCmd
        {
            get
            {
                return Commands.switchZoomModeCmd;
            }
        }

        public static AllCommands.ResetLastZoomCommand ResetLastZoomCmd
        {
            get
            {
                return Commands.resetLastZoomCmd;
            }
        }

        public static AllCommands.ResetAllZoomCommand ResetAllZoomCmd
        {
            get
            {
                return Commands.resetAllZoomCmd;
            }
        }

        public static AllCommands.AutosetCommand AutosetCmd
        {
            get
            {
                return Commands.autosetCmd;
            }
        }

        public static AllCommands.TogglePlayPauseCommand TogglePlayPauseCmd
        {
            get
            {
                return Commands.togglePlayPauseCmd;
            }
        }
        public static AllCommands.ToggleMeasurementCommand ToggleMeasurementCmd
        {
            get
            {
                return Commands.toggleMeasurementCmd;
            }
        }
        /// <summary>
        /// Last entry; a new command needs both a static field above and a getter here so that
        /// bindings can reach its single instance.
        /// </summary>
        public static AllCommands.ToggleStartStopCommand ToggleStartStopCmd
        {
            get
            {
                return Commands.toggleStartStopCmd;
            }
        }
    }
}
