using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A list of items of which at most one is selected. Selecting an item, through its
    /// IsSelected or through MySelectedItem, unselects the one selected before and raises
    /// SelectionUpdated; unselecting the selected item leaves no selection and raises it too.
    /// Only the selected index is serialized; DeSerialize applies it to the items built again.
    /// </summary>
    [Serializable]
    public class TwoStateSingleSelectableCollection : BindableBase
    {
        [NonSerialized]
        private Dispatcher dispatcher;
        [NonSerialized]
        private object[] locks;
        [NonSerialized]
        private ObservableCollection<TwoStateSelectUnselectEvent> _MyItems;
        [NonSerialized]
        private TwoStateSelectUnselectEvent _MySelectedItem;
        private int _MySelectedIndex = -1;

        [field: NonSerialized]
        public event EventHandler<EventArgs> SelectionUpdated;

        /// <summary>
        /// The list is changed on the dispatcher's thread, since views bind to it. With locks given,
        /// a selection change is reported on a worker thread that holds them, in the given order, so
        /// the caller, often the dispatcher's thread, never waits on a lock a worker holds.
        /// </summary>
        public TwoStateSingleSelectableCollection(Dispatcher dispatcher, params object[] locks)
        {
            this.dispatcher = dispatcher;
            this.locks = locks;
            _MyItems = new ObservableCollection<TwoStateSelectUnselectEvent>();
        }

        public ObservableCollection<TwoStateSelectUnselectEvent> MyItems
        {
            get { return _MyItems; }
        }

        public TwoStateSelectUnselectEvent MySelectedItem
        {
            get { return _MySelectedItem; }
            set { value.IsSelected = true; }
        }

        /// <summary>
        /// The index of the selected item, or -1 when none is selected.
        /// </summary>
        public int MySelectedIndex
        {
            get { return _MySelectedIndex; }
        }

        public int ItemsCountMinus1
        {
            get { return _MyItems.Count - 1; }
        }

        /// <summary>
        /// Adds an item; one added already selected becomes the selection.
        /// </summary>
        public void AddItem(TwoStateSelectUnselectEvent item)
        {
            OnDispatcher(() => _MyItems.Add(item));
            item.SelectionStateChanged += Item_SelectionStateChanged;
            if (item.IsSelected)
                ApplySelection(item, true);
            OnPropertyChanged("ItemsCountMinus1");
        }

        /// <summary>
        /// Removes every item and leaves no selection, without raising SelectionUpdated.
        /// </summary>
        public void Clear()
        {
            foreach (TwoStateSelectUnselectEvent item in _MyItems)
                item.SelectionStateChanged -= Item_SelectionStateChanged;
            OnDispatcher(() => _MyItems.Clear());
            _MySelectedItem = null;
            _MySelectedIndex = -1;
            OnPropertyChanged("MySelectedItem");
            OnPropertyChanged("MySelectedIndex");
            OnPropertyChanged("ItemsCountMinus1");
        }

        /// <summary>
        /// Selects the item at the restored index. A null source, or an index that is not in the
        /// list, selects the first item.
        /// </summary>
        public void DeSerialize(TwoStateSingleSelectableCollection source)
        {
            if (_MyItems.Count == 0)
                return;
            int index = source == null ? 0 : source.MySelectedIndex;
            if (index < 0 || index >= _MyItems.Count)
                index = 0;
            _MyItems[index].IsSelected = true;
        }

        private void Item_SelectionStateChanged(object sender, EventArgs e)
        {
            TwoStateSelectUnselectEvent item = (TwoStateSelectUnselectEvent)sender;
            ApplySelection(item, item.IsSelected);
        }

        private void ApplySelection(TwoStateSelectUnselectEvent item, bool isSelected)
        {
            if (isSelected)
            {
                TwoStateSelectUnselectEvent previous = _MySelectedItem;
                _MySelectedItem = item;
                _MySelectedIndex = _MyItems.IndexOf(item);
                if (previous != null && previous != item)
                    previous.SetSelectedQuietly(false);
            }
            else
            {
                if (item != _MySelectedItem)
                    return;
                _MySelectedItem = null;
                _MySelectedIndex = -1;
            }
            OnPropertyChanged("MySelectedItem");
            OnPropertyChanged("MySelectedIndex");
            if (locks.Length == 0)
                RaiseSelectionUpdated();
            else
                Task.Run(() => RaiseSelectionUpdatedLocked());
        }

        private void RaiseSelectionUpdatedLocked()
        {
            int entered = 0;
            try
            {
                for (; entered < locks.Length; entered++)
                    Monitor.Enter(locks[entered]);
                RaiseSelectionUpdated();
            }
            finally
            {
                for (int i = entered - 1; i >= 0; i--)
                    Monitor.Exit(locks[i]);
            }
        }

        private void RaiseSelectionUpdated()
        {
            EventHandler<EventArgs> handler = SelectionUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnDispatcher(Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(DispatcherPriority.Normal, action);
        }
    }
}
