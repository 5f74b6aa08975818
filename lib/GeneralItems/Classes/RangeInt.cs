using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// An integer range MyMin..MyMax inside fixed limits. Each bound is held inside the limits
    /// and never passes the other bound, so MyMin &lt;= MyMax always holds. A change of either
    /// bound raises MinMaxChanged.
    /// </summary>
    [Serializable]
    public class RangeInt : BindableBase
    {
        private readonly int lowerLimit;
        private readonly int upperLimit;
        private int _MyMin;
        private int _MyMax;

        [field: NonSerialized]
        public event EventHandler<EventArgs> MinMaxChanged;

        /// <summary>
        /// The limits are also the starting range, e.g. RangeInt(1, 50) starts at 1..50.
        /// </summary>
        public RangeInt(int min, int max)
        {
            lowerLimit = min;
            upperLimit = max;
            _MyMin = min;
            _MyMax = max;
        }

        public int MyMin
        {
            get { return _MyMin; }
            set { SetBound(ref _MyMin, Math.Min(Math.Max(value, lowerLimit), _MyMax), "MyMin"); }
        }

        public int MyMax
        {
            get { return _MyMax; }
            set { SetBound(ref _MyMax, Math.Max(Math.Min(value, upperLimit), _MyMin), "MyMax"); }
        }

        private void SetBound(ref int bound, int newValue, string propertyName)
        {
            if (bound != newValue)
            {
                bound = newValue;
                EventHandler<EventArgs> ev = MinMaxChanged;
                if (ev != null)
                    ev(this, EventArgs.Empty);
            }
            // Also raised for a clamped value, so a bound typed out of range is shown corrected.
            OnPropertyChanged(propertyName);
        }
    }
}
