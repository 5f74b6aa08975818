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
        /// Main axes from 0 to the given numbers of divisions, and one additional X axis, the
        /// control's first time axis.
        /// </summary>
        public static void InitializeScopeWithXAndYand1AddX(Scope scope, int xDivisions, int yDivisions)
        {
            InitializeDivisionAxis(scope.XAxis, xDivisions);
            InitializeDivisionAxis(scope.YAxis, yDivisions);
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

        private static void InitializeDivisionAxis(ScopeAxis axis, int divisions)
        {
            axis.Min.Value = 0;
            axis.Min.DataValue = 0;
            axis.Max.Value = divisions;
            axis.Max.DataValue = divisions;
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
