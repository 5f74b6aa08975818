using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A selectable value shown before a postfix, e.g. 125000 "S / sec" for a data rate.
    /// </summary>
    [Serializable]
    public class DoublePostFormat : TwoStateSelectUnselectEvent
    {
        private double _MyValue;
        private string _MyPostFix;

        public double MyValue
        {
            get { return _MyValue; }
            set
            {
                _MyValue = value;
                OnPropertyChanged("MyValue");
            }
        }

        public string MyPostFix
        {
            get { return _MyPostFix; }
            set
            {
                _MyPostFix = value;
                OnPropertyChanged("MyPostFix");
            }
        }
    }
}
