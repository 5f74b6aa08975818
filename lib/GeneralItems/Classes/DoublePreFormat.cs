using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A selectable value shown after a prefix, e.g. "x" 2 for a playback speed.
    /// </summary>
    [Serializable]
    public class DoublePreFormat : TwoStateSelectUnselectEvent
    {
        private double _MyValue;
        private string _MyPreFix;

        public double MyValue
        {
            get { return _MyValue; }
            set
            {
                _MyValue = value;
                OnPropertyChanged("MyValue");
            }
        }

        public string MyPreFix
        {
            get { return _MyPreFix; }
            set
            {
                _MyPreFix = value;
                OnPropertyChanged("MyPreFix");
            }
        }
    }
}
