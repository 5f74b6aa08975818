using System;

namespace GeneralItems.Interfaces
{
    /// <summary>
    /// Tells its listeners when it is disposed.
    /// </summary>
    public interface IDisposeNotifier
    {
        event EventHandler<EventArgs> Disposing;
    }
}
