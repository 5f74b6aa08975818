using System;
using GeneralItems.Classes;
using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// One cursor of a scope: its point in divisions of the scope's main X axis and the time the
    /// scope computes for that point.
    /// </summary>
    [Serializable]
    public class SingleCursorViewModel : BindableBase
    {
        [NonSerialized]
        private ScopeCursor myCursor;
        [NonSerialized]
        private SingleBoolElement updateRequirement;
        private readonly double maxPoint;
        private readonly double minPoint;
        private double _CursorTime;

        public SingleCursorViewModel(SingleBoolElement updateRequirement, ScopeCursor cursor, double maxPoint, double minPoint, double startPoint)
        {
            this.updateRequirement = updateRequirement;
            myCursor = cursor;
            this.maxPoint = maxPoint;
            this.minPoint = minPoint;
            CursorPoint = startPoint;
        }

        /// <summary>
        /// The cursor's place, kept between the scope's first and last division.
        /// </summary>
        public double CursorPoint
        {
            get { return Clamp(myCursor.Position.X); }
            set
            {
                myCursor.Position.X = Clamp(value);
                updateRequirement.Value = true;
                OnPropertyChanged("CursorPoint");
            }
        }

        public double CursorTime
        {
            get { return _CursorTime; }
            set
            {
                _CursorTime = value;
                OnPropertyChanged("CursorTime");
            }
        }

        internal void Show(bool isShown)
        {
            myCursor.Visible = isShown;
            myCursor.CanDrag = isShown;
        }

        private double Clamp(double point)
        {
            return point < minPoint ? minPoint : point > maxPoint ? maxPoint : point;
        }
    }

    /// <summary>
    /// The two cursors of a scope and the time between them. They are shown, and measured, only
    /// while the mode is not Off; every change asks the scope to measure again.
    /// </summary>
    [Serializable]
    public class DualCursorViewModel : BindableBase
    {
        [NonSerialized]
        private SingleBoolElement updateRequirement;
        private CursorModes _CurrentMode = CursorModes.Off;
        private double _Difference;

        /// <summary>
        /// The cursors start at a quarter and three quarters of the span between the points.
        /// </summary>
        public DualCursorViewModel(SingleBoolElement updateRequirement, ScopeCursor cursor1, ScopeCursor cursor2, double maxPoint, double minPoint)
        {
            this.updateRequirement = updateRequirement;
            Cursor1 = new SingleCursorViewModel(updateRequirement, cursor1, maxPoint, minPoint, minPoint + (maxPoint - minPoint) / 4);
            Cursor2 = new SingleCursorViewModel(updateRequirement, cursor2, maxPoint, minPoint, minPoint + 3 * (maxPoint - minPoint) / 4);
            CurrentMode = CursorModes.Off;
        }

        public SingleCursorViewModel Cursor1 { get; }

        public SingleCursorViewModel Cursor2 { get; }

        public CursorModes CurrentMode
        {
            get { return _CurrentMode; }
            set
            {
                _CurrentMode = value;
                Cursor1.Show(value != CursorModes.Off);
                Cursor2.Show(value != CursorModes.Off);
                updateRequirement.Value = true;
                OnPropertyChanged("CurrentMode");
            }
        }

        /// <summary>
        /// The time from the first cursor to the second.
        /// </summary>
        public double Difference
        {
            get { return _Difference; }
            set
            {
                _Difference = value;
                OnPropertyChanged("Difference");
            }
        }
    }
}
