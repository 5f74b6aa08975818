using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// Sets up the axes of the plotting controls. The main axes of a control count divisions (the
    /// grid and the cursors use them); every trace gets additional axes, hidden until the caller
    /// shows them, to which its data is scaled.
    /// </summary>
    public static class IxvotixMethods
    {
        /// <summary>
        /// Main X axis from 0 to the given number of divisions, main Y axis centred on 0 (the
        /// zooms and mouse handlers read a Y point as divisions above the centre), and one
        /// additional X axis, the control's first time axis.
        /// </summary>
        public static void InitializeScopeWithXAndYand1AddX(Scope scope, int xDivisions, int yDivisions)
        {
            InitializeDivisionAxis(scope.XAxis, 0, xDivisions);
            InitializeDivisionAxis(scope.YAxis, -yDivisions / 2.0, yDivisions / 2.0);
            scope.Legend.Visible = false;
            InitializeXAxis(scope.XAxis.AdditionalAxes.Add().Axis);
        }

        public static void InitializeXAxis(AdditionalScopeXAxis axis)
        {
            InitializeDataAxis(axis);
        }

        public static void InitializeYAxis(AdditionalScopeYAxis axis)
        {
            InitializeDataAxis(axis);
        }

        private static void InitializeDivisionAxis(ScopeAxis axis, double min, double max)
        {
            axis.Min.Value = min;
            axis.Min.DataValue = min;
            axis.Max.Value = max;
            axis.Max.DataValue = max;
            axis.MajorTicks.Mode = MajorTicksMode.Caculated;
            axis.Visible = false;
            axis.ToolBar.Visible = false;
            axis.Zooming.MousePan = false;
            axis.Zooming.MouseWheelEnabled = false;
            axis.DataView.Lines.Visible = true;
        }

        private static void InitializeDataAxis(ScopeAxis axis)
        {
            axis.Visible = false;
            axis.AxisLabel.Text = string.Empty;
            axis.ToolBar.Visible = false;
            axis.Zooming.MousePan = false;
            axis.Zooming.MouseWheelEnabled = false;
            axis.DataView.Lines.Visible = false;
        }
    }
}
