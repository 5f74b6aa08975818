using System;
using GeneralItems.Classes;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// The edge a trigger fires on. The programs name each edge in two ways; both names share the
    /// value (the online program offers Positive and Negative and tests Rising and Falling).
    /// </summary>
    public enum TriggerEdgeType
    {
        Rising = 0,
        Positive = Rising,
        Falling = 1,
        Negative = Falling
    }

    /// <summary>
    /// One selectable edge of the trigger's edge list.
    /// </summary>
    [Serializable]
    public class TriggerEdge : TwoStateSelectUnselectEvent
    {
        private TriggerEdgeType _MyEdgeType;

        public TriggerEdgeType MyEdgeType
        {
            get { return _MyEdgeType; }
            set
            {
                _MyEdgeType = value;
                MyName = value == TriggerEdgeType.Rising ? "Rising" : "Falling";
                OnPropertyChanged("MyEdgeType");
            }
        }
    }
}
