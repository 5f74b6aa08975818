// Stand-in for the plotting controls' oscilloscope chart (Ixvotix.PlotLab.Scope), a WinForms control.
// It keeps its channels, axes, cursors and settings and draws nothing but its title label. A mouse
// drag with mouse zoom on zooms the main axes and UndoZoom takes the last zoom back; both raise
// ZoomChanged.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Ixvotix.PlotLab
{
    public class ScopeZooming
    {
        public DisplayZoomMode Mode { get; set; }
        public bool MouseZoom { get; set; } = true;
        public bool MouseWheelEnabled { get; set; } = true;
        public bool KeyboardZoom { get; set; } = true;
        public bool HoldOnZoom { get; set; } = true;
        public bool HoldWhileZooming { get; set; } = true;
    }

    public class ScopeLegend
    {
        public bool Visible { get; set; }
    }

    /// <summary>The plotting area of the scope, in pixels of the control.</summary>
    public class ScopeDataView
    {
        readonly Control _Owner;

        internal ScopeDataView(Control owner)
        {
            _Owner = owner;
        }

        public int Left { get { return _Owner.ClientRectangle.Left; } }
        public int Top { get { return _Owner.ClientRectangle.Top; } }
        public int Width { get { return _Owner.ClientRectangle.Width; } }
        public int Height { get { return _Owner.ClientRectangle.Height; } }
    }

    public class Scope : Control
    {
        /// <summary>The main axes' ranges (X min, X max, Y min, Y max) before each zoom.</summary>
        readonly Stack<double[]> _ZoomHistory = new Stack<double[]>();
        Point? _ZoomStart;

        public Scope()
        {
            // The title label is the first child control.
            Controls.Add(new Label { Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleCenter });
            DataView = new ScopeDataView(this);
        }

        public ScopeChannels Channels { get; } = new ScopeChannels();
        public ScopeCursors Cursors { get; } = new ScopeCursors();
        public ScopeXAxis XAxis { get; } = new ScopeXAxis();
        public ScopeYAxis YAxis { get; } = new ScopeYAxis();
        public ScopeZooming Zooming { get; } = new ScopeZooming();
        public ScopeLegend Legend { get; } = new ScopeLegend();
        public ScopeDataView DataView { get; }
        /// <summary>While set the display is not updated.</summary>
        public bool Hold { get; set; }
        public bool ShowFocus { get; set; } = true;

        public event ZoomChangedEvent ZoomChanged;
        public event CustomMouseLabelEvent CustomMouseHitLabel;
        public event OverChannelEvent OverChannel;
        public event EventHandler LeaveChannel;
        public event DataToolTipEvent DataToolTip;
        public new event EventHandler MouseClick;

        public void UndoZoom()
        {
            if (_ZoomHistory.Count == 0) return;
            double[] ranges = _ZoomHistory.Pop();
            SetRanges(ranges[0], ranges[1], ranges[2], ranges[3]);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            MouseClick?.Invoke(this, e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _ZoomStart = Zooming.MouseZoom && e.Button == MouseButtons.Left ? e.Location : (Point?)null;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_ZoomStart == null) return;
            Point start = _ZoomStart.Value;
            _ZoomStart = null;
            if (start == e.Location || DataView.Width <= 0 || DataView.Height <= 0) return;

            double xMin = XAxis.Min.Value, xMax = XAxis.Max.Value, yMin = YAxis.Min.Value, yMax = YAxis.Max.Value;
            double x1 = xMin, x2 = xMax, y1 = yMin, y2 = yMax;
            if (Zooming.Mode != DisplayZoomMode.Vertical)
            {
                x1 = xMin + (start.X - DataView.Left) * (xMax - xMin) / DataView.Width;
                x2 = xMin + (e.X - DataView.Left) * (xMax - xMin) / DataView.Width;
            }
            if (Zooming.Mode != DisplayZoomMode.Horizontal)
            {
                // Pixel rows grow downwards, axis values upwards.
                y1 = yMax - (start.Y - DataView.Top) * (yMax - yMin) / DataView.Height;
                y2 = yMax - (e.Y - DataView.Top) * (yMax - yMin) / DataView.Height;
            }
            _ZoomHistory.Push(new[] { xMin, xMax, yMin, yMax });
            SetRanges(Math.Min(x1, x2), Math.Max(x1, x2), Math.Min(y1, y2), Math.Max(y1, y2));
        }

        void SetRanges(double xMin, double xMax, double yMin, double yMax)
        {
            DisplayZoomValues values = new DisplayZoomValues
            {
                XOldMin = XAxis.Min.Value,
                XOldMax = XAxis.Max.Value,
                YOldMin = YAxis.Min.Value,
                YOldMax = YAxis.Max.Value,
                XMin = xMin,
                XMax = xMax,
                YMin = yMin,
                YMax = yMax
            };
            XAxis.SetRange(xMin, xMax);
            YAxis.SetRange(yMin, yMax);
            ZoomChanged?.Invoke(this, new ZoomChangedEventArgs(values));
        }
    }
}
