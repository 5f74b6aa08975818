using GeneralItems.Classes;

namespace SharedOnlineAndViewer.SingleInstance
{
    /// <summary>
    /// Holds the longest measurement text; the measurement views size their columns to it, so a
    /// change in its length is all that needs telling.
    /// </summary>
    public class MeasurementWidthComputer : BindableBase
    {
        private static MeasurementWidthComputer _Instance;

        private string _MyWidthCalculatorText = string.Empty;

        private MeasurementWidthComputer()
        {
        }

        public static MeasurementWidthComputer Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new MeasurementWidthComputer();
                return _Instance;
            }
        }

        public string MyWidthCalculatorText
        {
            get { return _MyWidthCalculatorText; }
        }

        /// <summary>
        /// Takes the longest text; only a change of length is passed on.
        /// </summary>
        public void NewSizeGetter(string text)
        {
            if (text == null)
                text = string.Empty;
            if (_MyWidthCalculatorText.Length != text.Length)
            {
                _MyWidthCalculatorText = text;
                OnPropertyChanged("MyWidthCalculatorText");
            }
        }
    }
}
