using System;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A boolean flag shared by reference between objects on different threads.
    /// </summary>
    [Serializable]
    public class SingleBoolElement
    {
        private volatile bool _Value;

        public bool Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }
}
