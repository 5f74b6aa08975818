namespace SharedOnlineAndViewer.SingleInstance
{
    /// <summary>
    /// Told the longest measurement text by the measurement managers. No view sizes its columns
    /// to it, so nothing is kept.
    /// </summary>
    public class MeasurementWidthComputer
    {
        private static MeasurementWidthComputer _Instance;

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

        public void NewSizeGetter(string text)
        {
        }
    }
}
