using System;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// Names an input by its device, serial number and channel. Two identifiers are equal when
    /// these three are, so an identifier kept with an operation finds its input after a restart.
    /// </summary>
    [Serializable]
    public class InputIdentifier
    {
        private int _MyChannelIndex;

        public string MyName { get; set; }

        public string MyDeviceName { get; set; }

        public string MySNo { get; set; }

        /// <summary>
        /// The zero-based channel of the device; setting it also sets the shown, one-based index.
        /// </summary>
        public int MyChannelIndex
        {
            get { return _MyChannelIndex; }
            set
            {
                _MyChannelIndex = value;
                MyShownChannelIndex = value + 1;
            }
        }

        public int MyShownChannelIndex { get; set; }

        public static bool operator ==(InputIdentifier a, InputIdentifier b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.MyDeviceName == b.MyDeviceName && a.MySNo == b.MySNo && a.MyChannelIndex == b.MyChannelIndex;
        }

        public static bool operator !=(InputIdentifier a, InputIdentifier b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as InputIdentifier;
        }

        public override int GetHashCode()
        {
            return (MyDeviceName + "_" + MySNo + "_" + MyChannelIndex).GetHashCode();
        }
    }
}
