using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A named item with a selected state that reports every change of that state, so that a
    /// TwoStateSingleSelectableCollection can keep one item selected.
    /// </summary>
    [Serializable]
    public class TwoStateSelectUnselectEvent : BindableBase
    {
        private string _MyName;
        private bool _IsSelected;

        /// <summary>
        /// Raised after IsSelected has changed.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> SelectionStateChanged;

        public string MyName
        {
            get { return _MyName; }
            set
            {
                _MyName = value;
                OnPropertyChanged("MyName");
            }
        }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                    EventHandler<EventArgs> handler = SelectionStateChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Sets the state without telling the owning collection, used by the collection itself.
        /// </summary>
        internal void SetSelectedQuietly(bool value)
        {
            if (_IsSelected != value)
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
