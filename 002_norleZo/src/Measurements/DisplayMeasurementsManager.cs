/*
 * Keeps the collection of measurements shown on the display and works out the widest label text so
 * a shared width computer can size the measurement boxes. The constructor publishes the same
 * collection instance to the main view model, so items added or removed through either reference
 * are seen by both. ChangeMeasurementSize joins each measurement's container name, unit and own
 * name, keeps the longest result, appends a fixed sample value text and hands the string to the
 * MeasurementWidthComputer singleton.
 */
using System.Collections.ObjectModel;
using Measurements.Interfaces;
using SharedOnlineAndViewer.SingleInstance;

namespace norleZo.Measurements
{
    public class DisplayMeasurementsManager
    {
        #region Fields
        /// <summary>
        /// Created once in the constructor and never replaced, so the reference given to the main
        /// view model stays valid for the lifetime of this manager.
        /// </summary>
        private ObservableCollection<IMeasurement> _Measurements;
        #endregion
        #region Properties
        public ObservableCollection<IMeasurement> Measurements
        {
            get { return _Measurements; }
        }
        #endregion
        #region Constants
        [System.NonSerialized]
        private const string sampleValueText = @"-888.888M";
        [System.NonSerialized]
        private const char maxSizedChar = 'W';
        #endregion
        #region Methods
        public DisplayMeasurementsManager()
        {
            _Measurements = new ObservableCollection<IMeasurement>();
            // Shares the reference rather than a copy, so the main view model always sees the
            // current contents of Measurements.
            norleZo.ApplicationWide.AppResources.MyMainViewModel.MyMeasurements = _Measurements;
        }

        public void ChangeMeasurementSize()
        {
            // Stays 0 when the collection is empty, in which case maxString stays empty as well.
            int maxSize = 0;
            string maxString = string.Empty;
            try
            {
                int currentSize = 0;
                string candidate = string.Empty;
                //calculate the max size
                for (int i = 0; i < Measurements.Count; i++)
                {
                    // For example, container "CH1", unit "V" and name "Rms" give "CH1VRms", so
                    // currentSize is 7.
                    candidate = Measurements[i].Container.MyName +
                        Measurements[i].MyUnit + Measurements[i].MyName;
                    currentSize = candidate.Length;
                    // Strict comparison keeps the first of several equally long candidates.
                    if (maxSize < currentSize)
                    {
                        maxSize = currentSize;
                        maxString = candidate;
                    }
                }
            }

            catch (System.Exception)
            {

            }
            finally
            {
                // With no measurements, or a failure on the first item, only the sample value text
                // is passed to the width computer.
                if (maxSize == 0)
                {
                    MeasurementWidthComputer.Instance.NewSizeGetter(maxString + sampleValueText);
                }
                else
                {
                    MeasurementWidthComputer.Instance.NewSizeGetter(maxString + sampleValueText);
                }
            }
        }
        #endregion
    }
}
