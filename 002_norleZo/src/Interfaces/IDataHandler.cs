namespace norleZo.Interfaces
{
    /// <summary>
    /// Reads the open file's data for the displays.
    /// </summary>
    public interface IDataHandler
    {
        /// <summary>
        /// Starts the display threads.
        /// </summary>
        void StartReading();
    }
}
