namespace SharedOnlineAndViewer.SingleInstance
{
    /// <summary>
    /// The single instance the start makes before the main view model is built.
    /// </summary>
    public class BusyContainer
    {
        private static BusyContainer _Instance;

        private BusyContainer()
        {
        }

        public static BusyContainer Instance
        {
            get
            {
                if (_Instance == null)
                    MakeNewInstance();
                return _Instance;
            }
        }

        public static void MakeNewInstance()
        {
            _Instance = new BusyContainer();
        }
    }
}
