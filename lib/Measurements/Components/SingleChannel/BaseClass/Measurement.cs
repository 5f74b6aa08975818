/*
 * Holds one measured quantity's name, unit, latest value and flags, raising a property change on
 * each set so bound views refresh. The managers that compute clear IsComputed first and then set
 * MyValue, which marks it computed again; setting MyValueBuffered afterwards copies that value for
 * display, or NaN if nothing was computed since the clearing. IsRequired raises RequirementChanged
 * only when it really changes.
 */
using System;
using GeneralItems.Classes;
using Measurements.Interfaces;

namespace Measurements.Components.SingleChannel.BaseClass
{
    /// <summary>
    /// One measured quantity. Setting MyValue marks it computed; MyValueBuffered is the value
    /// shown, refreshed from MyValue whenever it is set.
    /// </summary>
    [Serializable]
    public abstract class Measurement : BindableBase, IMeasurement
    {
        private string _MyUnit;
        private double _MyValue;
        /// <summary>
        /// Starts at NaN, so nothing is shown before the first computed refresh.
        /// </summary>
        private double _MyValueBuffered = double.NaN;
        private bool _IsRequired = true;
        private bool _IsApplicable;
        [NonSerialized]
        private IMeasurementContainer _Container;

        /// <summary>Raised when IsRequired changes.</summary>
        [field: NonSerialized]
        public event EventHandler RequirementChanged;

        protected Measurement(string name, string unit)
        {
            MyName = name;
            _MyUnit = unit;
        }

        public string MyName { get; private set; }

        public string MyUnit
        {
            get { return _MyUnit; }
            set { _MyUnit = value; OnPropertyChanged("MyUnit"); }
        }

        public double MyValue
        {
            get { return _MyValue; }
            set
            {
                _MyValue = value;
                IsComputed = true;
                OnPropertyChanged("MyValue");
            }
        }

        public double MyValueBuffered
        {
            get { return _MyValueBuffered; }
            set
            {
                // The assigned value is ignored: after MyValue = 50 with IsComputed true, setting
                // 0 shows 50; once IsComputed has been cleared, any set shows NaN.
                _MyValueBuffered = IsComputed ? _MyValue : double.NaN;
                OnPropertyChanged("MyValueBuffered");
            }
        }

        public bool IsComputed { get; set; }

        /// <summary>Wanted by the user; only required measurements are computed.</summary>
        public bool IsRequired
        {
            get { return _IsRequired; }
            set
            {
                // Returning on an unchanged value keeps RequirementChanged, and what listens to it
                // on other channels, from firing for non-changes.
                if (_IsRequired == value)
                    return;
                _IsRequired = value;
                OnPropertyChanged("IsRequired");
                // Copying the handler to a local means one unsubscribed between the check and the
                // call cannot cause a null call.
                EventHandler handler = RequirementChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Makes sense for the channel; only applicable measurements are offered and computed.</summary>
        public bool IsApplicable
        {
            get { return _IsApplicable; }
            set { _IsApplicable = value; OnPropertyChanged("IsApplicable"); }
        }

        public IMeasurementContainer Container
        {
            get { return _Container; }
            set { _Container = value; OnPropertyChanged("Container"); }
        }

        internal bool IsWanted
        {
            // Both flags must hold; an applicable measurement the user has turned off is skipped
            // by the managers' Compute methods.
            get { return _IsApplicable && _IsRequired; }
        }
    }
}
