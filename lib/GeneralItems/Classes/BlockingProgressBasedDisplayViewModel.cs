using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// The text of a busy display that blocks the user while a long task runs.
    /// </summary>
    public class BlockingProgressBasedDisplayViewModel : BindableBase
    {
        private string _MyMessage;

        public string MyMessage
        {
            get { return _MyMessage; }
            set
            {
                _MyMessage = value;
                OnPropertyChanged("MyMessage");
            }
        }
    }
}
