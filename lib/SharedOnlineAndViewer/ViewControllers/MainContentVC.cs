using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.ViewControllers
{
    /// <summary>
    /// The single instance the programs hand their main plotter settings to.
    /// </summary>
    public class MainContentVC
    {
        private static MainContentVC _Instance;

        private MainContentVC()
        {
        }

        public static MainContentVC Instance
        {
            get
            {
                if (_Instance == null)
                    MakeNewInstance();
                return _Instance;
            }
        }

        public static void MakeNewInstance()
        {
            _Instance = new MainContentVC();
        }

        /// <summary>
        /// Nothing reads the settings back, so none are kept.
        /// </summary>
        public void SetMainPlotterControls(MainPlotterSettingsViewModel mainPlotterControls)
        {
        }
    }
}
