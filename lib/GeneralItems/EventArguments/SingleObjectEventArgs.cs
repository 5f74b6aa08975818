/*
 * Event arguments that carry one settable object, possibly null, to handlers.
 */
using System;

namespace GeneralItems.EventArguments
{
    public class SingleObjectEventArgs : EventArgs
    {
        public object Value { get; set; }
    }
}
