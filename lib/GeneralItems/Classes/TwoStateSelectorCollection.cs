using System;
using System.Collections.ObjectModel;
using GeneralItems.Interfaces;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A list of items, each selected or not on its own (the view, e.g. a tab control, keeps
    /// one of them selected).
    /// </summary>
    [Serializable]
    public class TwoStateSelectorCollection : BindableBase
    {
        private readonly ObservableCollection<ITwoStateSelector> _MyItems = new ObservableCollection<ITwoStateSelector>();

        public ObservableCollection<ITwoStateSelector> MyItems
        {
            get { return _MyItems; }
        }

        public void AddItem(ITwoStateSelector item)
        {
            _MyItems.Add(item);
        }

        /// <summary>
        /// Copies the selected states of a restored list item by item. A null source selects the
        /// first item only.
        /// </summary>
        public void DeSerialize(TwoStateSelectorCollection source)
        {
            for (int i = 0; i < _MyItems.Count; i++)
            {
                if (source == null)
                    _MyItems[i].IsSelectedItem = i == 0;
                else if (i < source.MyItems.Count)
                    _MyItems[i].IsSelectedItem = source.MyItems[i].IsSelectedItem;
            }
        }
    }
}
