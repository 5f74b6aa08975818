// Stand-in for the plotting controls' scope channels and their data (Ixvotix.PlotLab).
// The data is taken and dropped; nothing is drawn from it.
using System.Drawing;

namespace Ixvotix.PlotLab
{
    public class ScopeChannelData
    {
        public void Clear()
        {
        }

        /// <summary>Y values at the sample indices 0, 1, 2 ...</summary>
        public void SetYData(double[] yData)
        {
        }

        public void SetXYData(double[] xData, double[] yData)
        {
        }
    }

    public class ScopeChannel
    {
        public ScopeChannelData Data { get; } = new ScopeChannelData();
        public ScopeChannelMode ChannelMode { get; set; }
        public Color Color { get; set; }
        public bool Visible { get; set; } = true;
        public int Width { get; set; } = 1;
        /// <summary>0 is the main axis, N above 0 the additional axis N - 1.</summary>
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }
    }

    public class ScopeChannels : ScopeItems<ScopeChannel>
    {
    }
}
