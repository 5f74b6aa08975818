using System;
using GeneralItems.Classes;

namespace GeneralItems.EventArguments
{
    /// <summary>
    /// Carries the message box to show.
    /// </summary>
    public class SingleMessageBoxEventArgs : EventArgs
    {
        public WPFMessageBoxViewModel Value { get; set; }
    }
}
