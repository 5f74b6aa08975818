using GeneralItems.Classes;

namespace norleZo.Channels
{
    /// <summary>
    /// A wrapper class that wraps a channel and selected State, mainly used in Spatial and Spectral wrap trees.
    /// </summary>
    public class TwoStateAndChannel : TwoStateSelectUnselectEvent
    {
        /// <summary>
        /// The channel shown by this tree node. The selected state comes from the base class. A
        /// change raises MyChannel so bindings update.
        /// </summary>
        private Channel _MyChannel;
        public Channel MyChannel
        {
            get { return _MyChannel; }
            set
            {
                _MyChannel = value;
                OnPropertyChanged("MyChannel");
            }
        }

        public TwoStateAndChannel()
            : base()
            {}
    }
}
