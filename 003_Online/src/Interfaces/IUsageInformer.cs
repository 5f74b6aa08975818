namespace Online.Interfaces
{
    using System;

    /// <summary>
    /// An interface that lets callers know the in use status of the class.
    /// </summary>
    public interface IUsageInformer
    {
        /// <summary>
        /// Who is informing us.
        /// </summary>
        string MyName { get; set; }

        /// <summary>
        /// Used status of class.
        /// </summary>
        bool IsUsed { get; set; }

        /// <summary>
        /// Fire events to indicate the class is being used.
        /// </summary>
        event EventHandler<EventArgs> UsageChanged;
    }
}
