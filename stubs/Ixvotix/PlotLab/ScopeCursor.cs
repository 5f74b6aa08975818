// Stand-in for the plotting controls' scope cursors (Ixvotix.PlotLab).
using System.Drawing;

namespace Ixvotix.PlotLab
{
    /// <summary>The cursor point in the units of the cursor's axes.</summary>
    public class ScopeCursorPosition
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class ScopeCursor
    {
        public ScopeCursorPosition Position { get; } = new ScopeCursorPosition();
        public DisplayCursorKind Kind { get; set; }
        public bool CanDrag { get; set; } = true;
        public bool Visible { get; set; } = true;
        public Color Color { get; set; }
        /// <summary>0 is the main axis, N above 0 the additional axis N - 1.</summary>
        public int XAxisIndex { get; set; }
        public int YAxisIndex { get; set; }
    }

    public class ScopeCursors : ScopeItems<ScopeCursor>
    {
        /// <summary>Appends count new cursors.</summary>
        public void Add(int count)
        {
            for (int i = 0; i < count; i++)
                Add();
        }
    }
}
