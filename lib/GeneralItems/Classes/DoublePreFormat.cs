using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A selectable value shown after a prefix, e.g. "x" 2 for a playback speed.
    /// </summary>
    [Serializable]
    public class DoublePreFormat : DoublePrePostFormat
    {
    }
}
