using System;
using GeneralItems.Classes;

namespace FourierTransformLibrary
{
    /// <summary>
    /// A selectable way of finding the fundamental, shown under MyName.
    /// </summary>
    [Serializable]
    public class FundamentalSelectionModes : TwoStateSelectUnselectEvent
    {
        public FundamentalSelectionModeTypes Mode { get; set; }
    }
}
