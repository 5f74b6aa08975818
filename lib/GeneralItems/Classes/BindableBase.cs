using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GeneralItems.Classes
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a named property. The event is not
    /// serialized, so subscribers are never written with the object.
    /// </summary>
    [Serializable]
    public class BindableBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without an argument the name of the calling property is used.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the bindings that a property with no setter of its own has a new value.
        /// </summary>
        public void UpdateForProperty(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
