/*
 * Adds a value, prefix and postfix to a selectable item. MyValue notifies bindings and then
 * ValueUpdated listeners, but only when the value really changes; the prefix and postfix setters
 * notify on every assignment.
 */
using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A value shown between a prefix and a postfix, e.g. "Divs: " 2 " V / Div". A change of
    /// MyValue raises ValueUpdated.
    /// </summary>
    [Serializable]
    public class DoublePrePostFormat : TwoStateSelectUnselectEvent
    {
        private double _MyValue;
        private string _MyPreFix;
        private string _MyPostFix;

        /// <summary>
        /// Kept out of serialization, so a restored item has no listeners until they subscribe
        /// again.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> ValueUpdated;

        public double MyValue
        {
            get { return _MyValue; }
            set
            {
                // Exact comparison: assigning the current value raises neither PropertyChanged nor
                // ValueUpdated.
                if (_MyValue != value)
                {
                    _MyValue = value;
                    OnPropertyChanged("MyValue");
                    EventHandler<EventArgs> handler = ValueUpdated;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
            }
        }

        public string MyPreFix
        {
            get { return _MyPreFix; }
            set
            {
                _MyPreFix = value;
                OnPropertyChanged("MyPreFix");
            }
        }

        public string MyPostFix
        {
            get { return _MyPostFix; }
            set
            {
                _MyPostFix = value;
                OnPropertyChanged("MyPostFix");
            }
        }
    }
}
