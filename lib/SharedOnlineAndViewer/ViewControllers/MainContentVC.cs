using GeneralItems.Classes;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.ViewControllers
{
    /// <summary>
    /// Gives the shared views the main plotter settings of the running program.
    /// </summary>
    public class MainContentVC : BindableBase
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

        public MainPlotterSettingsViewModel MyMainPlotterControls
        {
            get { return _MyMainPlotterControls; }
        }

        public void SetMainPlotterControls(MainPlotterSettingsViewModel mainPlotterControls)
        {
            _MyMainPlotterControls = mainPlotterControls;
            OnPropertyChanged("MyMainPlotterControls");
        }
    }
}
