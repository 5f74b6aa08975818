using System;
using GeneralItems.Enums;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A selectable unit of the spectrum display.
    /// </summary>
    [Serializable]
    public class FFTUnit : TwoStateSelectUnselectEvent
    {
        private FFTUnitType _MyUnit;

        public FFTUnitType MyUnit
        {
            get { return _MyUnit; }
            set
            {
                _MyUnit = value;
                OnPropertyChanged("MyUnit");
            }
        }
    }
}
