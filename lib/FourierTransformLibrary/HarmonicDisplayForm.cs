using System;
using GeneralItems.Classes;

namespace FourierTransformLibrary
{
    /// <summary>
    /// A selectable form of the harmonics display.
    /// </summary>
    [Serializable]
    public class HarmonicDisplayForm : TwoStateSelectUnselectEvent
    {
        public HarmonicsDisplayFormType MyForm { get; set; }
    }
}
