using System.Collections;
using System.Collections.Generic;
using Measurements.Interfaces;

namespace Measurements.Managers
{
    /// <summary>
    /// Passes the channels chosen in a list to the dual-channel measurements.
    /// </summary>
    public class FakeMeasurementManager
    {
        private readonly DualChannelMeasurementsManager manager;

        public FakeMeasurementManager(DualChannelMeasurementsManager manager)
        {
            this.manager = manager;
        }

        /// <summary>
        /// The first two chosen items that are measurement sources become the first and second
        /// source, in the order chosen.
        /// </summary>
        public void UpdateSelection(IList selectedItems)
        {
            List<IDualChannelMeasurementSource> sources = new List<IDualChannelMeasurementSource>();
            for (int i = 0; i < selectedItems.Count && sources.Count < 2; i++)
                if (selectedItems[i] is IDualChannelMeasurementSource)
                    sources.Add(selectedItems[i] as IDualChannelMeasurementSource);
            manager.SetSources(sources.Count > 0 ? sources[0] : null, sources.Count > 1 ? sources[1] : null);
        }
    }
}
