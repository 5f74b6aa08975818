using System;
using GeneralItems.Classes;

namespace FourierTransformLibrary.WindowFunctions
{
    /// <summary>
    /// A selectable window function, shown under MyName.
    /// </summary>
    [Serializable]
    public class MITFFTWindow : TwoStateSelectUnselectEvent
    {
        public WindowFunctionTypes MyWindowType { get; set; }
    }
}
