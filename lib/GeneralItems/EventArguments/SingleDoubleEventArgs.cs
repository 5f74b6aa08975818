/*
 * Event arguments that carry one settable double value to handlers.
 */
using System;

namespace GeneralItems.EventArguments
{
    public class SingleDoubleEventArgs : EventArgs
    {
        public double Value { get; set; }
    }
}
