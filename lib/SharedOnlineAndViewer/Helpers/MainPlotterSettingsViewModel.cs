using System;
using GeneralItems.Classes;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// The main plotter's own controls: whether the measurements are shown, which is kept, and
    /// the save, copy and print options, which the commands open and the views close again.
    /// </summary>
    [Serializable]
    public class MainPlotterSettingsViewModel : BindableBase
    {
        private bool _AreMeasurementsVisible = true;

        [NonSerialized]
        private bool _IsSaveOpen;
        [NonSerialized]
        private bool _IsCopyOpen;
        [NonSerialized]
        private bool _IsPrintOpen;

        public bool AreMeasurementsVisible
        {
            get { return _AreMeasurementsVisible; }
            set
            {
                _AreMeasurementsVisible = value;
                OnPropertyChanged("AreMeasurementsVisible");
            }
        }

        public bool IsSaveOpen
        {
            get { return _IsSaveOpen; }
            set
            {
                _IsSaveOpen = value;
                OnPropertyChanged("IsSaveOpen");
            }
        }

        public bool IsCopyOpen
        {
            get { return _IsCopyOpen; }
            set
            {
                _IsCopyOpen = value;
                OnPropertyChanged("IsCopyOpen");
            }
        }

        public bool IsPrintOpen
        {
            get { return _IsPrintOpen; }
            set
            {
                _IsPrintOpen = value;
                OnPropertyChanged("IsPrintOpen");
            }
        }

        /// <summary>
        /// Takes the kept state of a stored copy; without one the measurements are shown.
        /// </summary>
        public void Deserialize(MainPlotterSettingsViewModel source)
        {
            AreMeasurementsVisible = source == null ? true : source.AreMeasurementsVisible;
        }
    }
}
