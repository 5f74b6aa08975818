using System;
using GeneralItems.Classes;
using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// A channel's values at the two cursors and their difference. A hidden trace, or a cursor
    /// outside the data, has no value (NaN).
    /// </summary>
    [Serializable]
    public class ChannelCurorResults : BindableBase
    {
        [NonSerialized]
        private ScopeChannel myChannel;
        private double _MyValue1 = double.NaN;
        private double _MyValue2 = double.NaN;
        private double _MyDifference = double.NaN;

        public ChannelCurorResults(SingleBoolElement updateRequirement, ScopeChannel channel)
        {
            myChannel = channel;
        }

        public double MyValue1
        {
            get { return _MyValue1; }
        }

        public double MyValue2
        {
            get { return _MyValue2; }
        }

        public double MyDifference
        {
            get { return _MyDifference; }
        }

        /// <summary>
        /// Reads the data at the two cursors, given as fractional sample indices counted from
        /// offset; 12.5 lies halfway between samples 12 and 13.
        /// </summary>
        public void GetCursorInfo(double start, double stop, double[] data, int offset)
        {
            bool isShown = myChannel == null || myChannel.Visible;
            _MyValue1 = isShown ? ValueAt(data, start - offset) : double.NaN;
            _MyValue2 = isShown ? ValueAt(data, stop - offset) : double.NaN;
            _MyDifference = _MyValue2 - _MyValue1;
            OnPropertyChanged("MyValue1");
            OnPropertyChanged("MyValue2");
            OnPropertyChanged("MyDifference");
        }

        private static double ValueAt(double[] data, double index)
        {
            if (data == null || data.Length == 0 || double.IsNaN(index) || index < 0 || index > data.Length - 1)
                return double.NaN;
            int lower = (int)Math.Floor(index);
            if (lower == data.Length - 1)
                return data[lower];
            double fraction = index - lower;
            return data[lower] + (data[lower + 1] - data[lower]) * fraction;
        }
    }
}
