/*
 * Event arguments that carry one settable string value to handlers.
 */
using System;

namespace GeneralItems.EventArguments
{
    public class SingleStringEventArgs : EventArgs
    {
        public string Value { get; set; }
    }
}
