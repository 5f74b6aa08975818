using System;
using GeneralItems.EventArguments;

namespace SharedOnlineAndViewer.Configurations
{
    /// <summary>
    /// How an input's raw values become values in its units: the units and the multiplier, each
    /// reported on change.
    /// </summary>
    public interface IChannelConfiguration
    {
        event EventHandler<SingleDoubleEventArgs> DataMultiplierUpdated;

        event EventHandler<SingleStringEventArgs> UnitsUpdated;

        void SetUnits(string units);

        void SetMultiplier(double multiplier);

        /// <summary>
        /// Reports the present units and multiplier again.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Takes the settings of a stored configuration of the same kind, or the defaults, and
        /// reports them.
        /// </summary>
        void Deserialize(IChannelConfiguration source);
    }
}
