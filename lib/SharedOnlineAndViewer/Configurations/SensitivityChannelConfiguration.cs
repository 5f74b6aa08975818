/*
 * Stores a probe's sensitivity and derives the multiplier as its inverse. Setting the sensitivity,
 * directly or through SetMultiplier, reports both the property change and the new multiplier;
 * taking a stored configuration reports only the property change.
 */
using System;
using System.Collections.Generic;

namespace SharedOnlineAndViewer.Configurations
{
    /// <summary>
    /// A configuration whose probe gives its sensitivity: raw values per unit, so the multiplier
    /// is 1 / Sensitivity.
    /// </summary>
    [Serializable]
    public abstract class SensitivityChannelConfiguration : ChannelConfigurationBase
    {
        private double _Sensitivity = 1;

        protected SensitivityChannelConfiguration(List<string> units)
            : base(units)
        {
        }

        public double Sensitivity
        {
            get { return _Sensitivity; }
            set
            {
                _Sensitivity = value;
                OnPropertyChanged("Sensitivity");
                OnDataMultiplierUpdated();
            }
        }

        protected override double Multiplier
        {
            get { return 1 / _Sensitivity; }
        }

        public override void SetMultiplier(double multiplier)
        {
            // A multiplier of 0.5 gives a sensitivity of 2, and Multiplier then reads 0.5 again.
            Sensitivity = 1 / multiplier;
        }

        protected override void TakeMultiplierOf(ChannelConfigurationBase stored)
        {
            // Without a stored configuration the sensitivity returns to 1, a multiplier of 1; a
            // stored one must be of this kind for the cast.
            _Sensitivity = stored == null ? 1 : ((SensitivityChannelConfiguration)stored).Sensitivity;
            OnPropertyChanged("Sensitivity");
        }
    }
}
