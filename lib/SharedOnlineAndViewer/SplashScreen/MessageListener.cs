using System.Windows.Threading;
using GeneralItems.Classes;

namespace SharedOnlineAndViewer.SplashScreen
{
    /// <summary>
    /// The progress message the splash window shows while the start works on the UI thread.
    /// </summary>
    public class MessageListener : BindableBase
    {
        private static MessageListener _Instance;

        private string _Message = string.Empty;

        private MessageListener()
        {
        }

        public static MessageListener Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new MessageListener();
                return _Instance;
            }
        }

        public string Message
        {
            get { return _Message; }
        }

        /// <summary>
        /// Takes the message and lets the dispatcher render it before the caller's work goes on.
        /// </summary>
        public void ReceiveMessage(string message)
        {
            _Message = message;
            OnPropertyChanged("Message");
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(EndFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object EndFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
