using GeneralItems.Classes;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// The status bar's texts: the last passing message and a message that stays until replaced.
    /// </summary>
    public class StatusBarViewModel : BindableBase
    {
        private string _MyMessage = string.Empty;
        private string _PermanentMessage = string.Empty;

        public string MyMessage
        {
            get { return _MyMessage; }
            set
            {
                _MyMessage = value;
                OnPropertyChanged("MyMessage");
            }
        }

        public string PermanentMessage
        {
            get { return _PermanentMessage; }
            set
            {
                _PermanentMessage = value;
                OnPropertyChanged("PermanentMessage");
            }
        }
    }
}
