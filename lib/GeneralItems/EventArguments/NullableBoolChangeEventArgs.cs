/*
 * Event arguments that carry no data beyond EventArgs itself.
 */
using System;

namespace GeneralItems.EventArguments
{
    public class NullableBoolChangeEventArgs : EventArgs
    {
    }
}
