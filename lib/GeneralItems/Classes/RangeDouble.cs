using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A range MyMin..MyMax of doubles, e.g. the frequency band in which the fundamental is
    /// searched.
    /// </summary>
    [Serializable]
    public class RangeDouble : BindableBase
    {
        private double _MyMin;
        private double _MyMax;

        public double MyMin
        {
            get { return _MyMin; }
            set
            {
                _MyMin = value;
                OnPropertyChanged("MyMin");
            }
        }

        public double MyMax
        {
            get { return _MyMax; }
            set
            {
                _MyMax = value;
                OnPropertyChanged("MyMax");
            }
        }

        /// <summary>
        /// Copies the bounds of a restored range; a null source resets both to 0.
        /// </summary>
        public void DeSerialize(RangeDouble source)
        {
            if (source != null)
            {
                MyMin = source.MyMin;
                MyMax = source.MyMax;
            }
            else
            {
                MyMin = 0;
                MyMax = 0;
            }
        }
    }
}
