// Stand-in for the plotting controls' multi-waterfall channel and cursor collections (Ixvotix.PlotLab).
using System.Collections.ObjectModel;

namespace Ixvotix.PlotLab
{
    public class MultiWaterfallChannel
    {
    }

    public class MultiWaterfallChannels : Collection<MultiWaterfallChannel>
    {
    }

    public class MultiWaterfallCursor
    {
    }

    public class MultiWaterfallCursors : Collection<MultiWaterfallCursor>
    {
    }
}
