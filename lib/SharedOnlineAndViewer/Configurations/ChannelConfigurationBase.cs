using System;
using System.Collections.Generic;
using GeneralItems.Classes;
using GeneralItems.EventArguments;

namespace SharedOnlineAndViewer.Configurations
{
    /// <summary>
    /// The units part of a channel configuration: the units chosen (by default the first the
    /// probe offers) and whether the user may change the configuration.
    /// </summary>
    [Serializable]
    public abstract class ChannelConfigurationBase : BindableBase, IChannelConfiguration
    {
        private readonly string defaultUnits;
        private string _Units;
        private bool _IsEditable = true;

        [field: NonSerialized]
        public event EventHandler<SingleDoubleEventArgs> DataMultiplierUpdated;

        [field: NonSerialized]
        public event EventHandler<SingleStringEventArgs> UnitsUpdated;

        /// <summary>
        /// The first of the offered units is the one chosen.
        /// </summary>
        protected ChannelConfigurationBase(List<string> units)
        {
            defaultUnits = units.Count > 0 ? units[0] : string.Empty;
            _Units = defaultUnits;
        }

        public string Units
        {
            get { return _Units; }
            set
            {
                _Units = value;
                OnPropertyChanged("Units");
                OnUnitsUpdated();
            }
        }

        public bool IsEditable
        {
            get { return _IsEditable; }
            set
            {
                _IsEditable = value;
                OnPropertyChanged("IsEditable");
            }
        }

        /// <summary>
        /// The value a raw value is multiplied by to be in the units.
        /// </summary>
        protected abstract double Multiplier { get; }

        public void SetUnits(string units)
        {
            Units = units;
        }

        public abstract void SetMultiplier(double multiplier);

        public void Refresh()
        {
            OnUnitsUpdated();
            OnDataMultiplierUpdated();
        }

        public void Deserialize(IChannelConfiguration source)
        {
            ChannelConfigurationBase stored = source as ChannelConfigurationBase;
            if (stored != null && stored.GetType() == GetType())
            {
                _Units = stored.Units;
                TakeMultiplierOf(stored);
            }
            else
            {
                _Units = defaultUnits;
                TakeMultiplierOf(null);
            }
            OnPropertyChanged("Units");
            Refresh();
        }

        /// <summary>
        /// Takes the multiplier settings of a stored configuration of the same kind, or the
        /// defaults for null, without reporting them.
        /// </summary>
        protected abstract void TakeMultiplierOf(ChannelConfigurationBase stored);

        protected void OnDataMultiplierUpdated()
        {
            EventHandler<SingleDoubleEventArgs> handler = DataMultiplierUpdated;
            if (handler != null)
                handler(this, new SingleDoubleEventArgs { Value = Multiplier });
        }

        private void OnUnitsUpdated()
        {
            EventHandler<SingleStringEventArgs> handler = UnitsUpdated;
            if (handler != null)
                handler(this, new SingleStringEventArgs { Value = _Units });
        }
    }
}
