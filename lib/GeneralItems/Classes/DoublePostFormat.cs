using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A selectable value shown before a postfix, e.g. 125000 "S / sec" for a data rate.
    /// </summary>
    [Serializable]
    public class DoublePostFormat : DoublePrePostFormat
    {
    }
}
