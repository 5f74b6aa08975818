using System;
using GeneralItems.Classes;
using GeneralItems.Enums;

namespace FourierTransformLibrary
{
    /// <summary>
    /// A selectable unit of the harmonics display.
    /// </summary>
    [Serializable]
    public class HarmonicsUnit : TwoStateSelectUnselectEvent
    {
        public HarmonicsUnitType MyUnit { get; set; }
    }
}
