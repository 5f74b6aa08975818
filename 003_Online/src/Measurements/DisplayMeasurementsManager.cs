/*
 * Picks the longest label among the displayed measurements, built from container name, unit and
 * measurement name, and hands it with a wide sample value to the shared width computer so the
 * measurement display can be sized for it. The constructor creates the collection and publishes it
 * to the main view model, so items added later through Measurements appear there too.
 */
#region Using Directives
using Measurements.Interfaces;
using Online.ApplicationWide;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.Collections.ObjectModel;
#endregion

namespace Online.Measurements
{
    public class DisplayMeasurementsManager
    {
        private ObservableCollection<IMeasurement> _Measurements;
        public ObservableCollection<IMeasurement> Measurements { get { return _Measurements; } }

        [NonSerialized]
        private const char maxSizedChar = 'W';
        [NonSerialized]
        private const string sampleValueText = "-888.888M";
        public DisplayMeasurementsManager()
        {
            _Measurements = new ObservableCollection<IMeasurement>();
            AppResources.MyMainViewModel.MyMeasurements = _Measurements;
        }

        /// <summary>
        /// If building a label throws, for example on a measurement without a container, the loop
        /// stops and the longest label found so far is still measured. With no measurements, only
        /// the sample value text is sent.
        /// </summary>
        public void ChangeMeasurementSize()
        {
            int MaxLength = 0;
            string MaxString = string.Empty;

            try
            {
                int CurrentLength = 0;
                string CurrentString = string.Empty;
                for (int i = 0; i < Measurements.Count; i++)
                {
                    CurrentString = Measurements[i].Container.MyName + Measurements[i].MyUnit + Measurements[i].MyName;

                    CurrentLength = CurrentString.Length;

                    if (MaxLength < CurrentLength)
                    {
                        MaxLength = CurrentLength;
                        MaxString = CurrentString;
                    }

                }

            }
            catch (Exception) { }
            finally
            {
                if (MaxLength == 0)
                {
                    MeasurementWidthComputer.Instance.NewSizeGetter(MaxString + sampleValueText);
                }
                else
                {
                    MeasurementWidthComputer.Instance.NewSizeGetter(MaxString + sampleValueText);
                }
            }
        }
    }
}
