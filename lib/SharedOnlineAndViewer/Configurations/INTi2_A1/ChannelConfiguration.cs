using System;
using System.Collections.Generic;

namespace SharedOnlineAndViewer.Configurations.INTi2_A1
{
    /// <summary>
    /// The configuration of an INTi2-A1 input: the units and the turns of the current transformer
    /// it measures through, so the multiplier is 1 / Turns.
    /// </summary>
    [Serializable]
    public class ChannelConfiguration : ChannelConfigurationBase
    {
        private uint _Turns = 1;

        public ChannelConfiguration(List<string> units)
            : base(units)
        {
        }

        public uint Turns
        {
            get { return _Turns; }
            set
            {
                _Turns = value;
                OnPropertyChanged("Turns");
                OnDataMultiplierUpdated();
            }
        }

        public double GetMultilplier()
        {
            return Multiplier;
        }

        protected override double Multiplier
        {
            get { return 1.0 / _Turns; }
        }

        /// <summary>
        /// The turns are the rounded inverse of the multiplier.
        /// </summary>
        public override void SetMultiplier(double multiplier)
        {
            Turns = (uint)Math.Round(1 / multiplier);
        }

        protected override void TakeMultiplierOf(ChannelConfigurationBase stored)
        {
            _Turns = stored == null ? 1 : ((ChannelConfiguration)stored).Turns;
            OnPropertyChanged("Turns");
        }
    }
}
