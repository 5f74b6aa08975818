using System.Collections;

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
            manager.SetSources(selectedItems);
        }
    }
}
