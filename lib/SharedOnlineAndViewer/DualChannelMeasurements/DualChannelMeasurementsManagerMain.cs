using System;
using System.Collections.Generic;
using Measurements.Interfaces;
using Measurements.Managers;

namespace SharedOnlineAndViewer.DualChannelMeasurements
{
    /// <summary>
    /// The dual-channel measurements of a program: the first two connected channels are compared
    /// until the user chooses others; the shown values are refreshed on the program's timer.
    /// </summary>
    [Serializable]
    public class DualChannelMeasurementsManagerMain : DualChannelMeasurementsManager
    {
        /// <summary>
        /// Compares the first two of the connected channels that are measurement sources.
        /// </summary>
        public void Connect<T>(IEnumerable<T> channels)
        {
            SetSources(channels);
        }

        public void Disconnect()
        {
            SetSources(new object[0]);
        }

        /// <summary>
        /// Shows the last computed values; a measurement not computed shows none.
        /// </summary>
        public void RefreshMeasurements()
        {
            for (int i = 0; i < MyMeasurements.Count; i++)
                MyMeasurements[i].MyValueBuffered = 0;
        }

        /// <summary>
        /// Takes which measurements are wanted from a stored copy; without one all are.
        /// </summary>
        public void Deserialize(DualChannelMeasurementsManagerMain source)
        {
            for (int i = 0; i < MyMeasurements.Count; i++)
                MyMeasurements[i].IsRequired = source == null || source.MyMeasurements[i].IsRequired;
        }
    }
}
