using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.ViewControllers
{
    /// <summary>
    /// Holds the main plotter settings of the running program.
    /// </summary>
    public class MainContentVC
    {
        private static MainContentVC _Instance;

        private MainPlotterSettingsViewModel _MyMainPlotterControls;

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

        public void SetMainPlotterControls(MainPlotterSettingsViewModel mainPlotterControls)
        {
            _MyMainPlotterControls = mainPlotterControls;
        }
    }
}
