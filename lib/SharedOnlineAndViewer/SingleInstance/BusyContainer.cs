namespace SharedOnlineAndViewer.SingleInstance
{
    /// <summary>
    /// The single instance the start makes before the main view model is built. It holds nothing
    /// and nothing reads it, so none is kept.
    /// </summary>
    public class BusyContainer
    {
        public static void MakeNewInstance()
        {
        }
    }
}
