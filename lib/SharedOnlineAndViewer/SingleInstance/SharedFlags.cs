using System;

namespace SharedOnlineAndViewer.SingleInstance
{
    /// <summary>
    /// The flags both programs share: whether a source (the probes, or a file in the viewer) is
    /// connected. Every change of the connection state raises ConnectionChanged.
    /// </summary>
    public class SharedFlags
    {
        private static SharedFlags _Instance;

        private bool _IsConnected;

        public event EventHandler<EventArgs> ConnectionChanged;

        private SharedFlags()
        {
        }

        /// <summary>
        /// Made on first use when the start has not made it.
        /// </summary>
        public static SharedFlags Instance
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
            _Instance = new SharedFlags();
        }

        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    EventHandler<EventArgs> handler = ConnectionChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
            }
        }
    }
}
