/*
 * Holds a name and a selected flag for binding, and raises PropertyChanged on every assignment. It
 * raises no selection event, so nothing here unselects other items.
 */
using System;
using GeneralItems.Interfaces;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A named item with a selected state, e.g. one scope type tab.
    /// </summary>
    [Serializable]
    public class TwoStateSelector : BindableBase, ITwoStateSelector
    {
        private string _MyName;
        private bool _IsSelectedItem;

        public string MyName
        {
            get { return _MyName; }
            set
            {
                _MyName = value;
                OnPropertyChanged("MyName");
            }
        }

        public bool IsSelectedItem
        {
            get { return _IsSelectedItem; }
            set
            {
                _IsSelectedItem = value;
                OnPropertyChanged("IsSelectedItem");
            }
        }
    }
}
