/*
 * Keeps a path's start point and WPF segment collection as bindable properties that raise change
 * notifications. It also turns an array of sample values into OxyPlot data points whose x
 * coordinates are spread evenly from 0 to 999.
 */
using GeneralItems.Classes;
using System.Collections.Generic;
using OxyPlot;
using System.Windows;

namespace norleZo.PathRepresenters
{
    public class InputPathInfo : BindableBase
    {
        private Point _StartPoint;
        public Point StartPoint
        {
            get
            {
                return this._StartPoint;
            }
            set
            {
                this._StartPoint = value;
                OnPropertyChanged("StartPoint");
            }
        }
        private System.Windows.Media.PathSegmentCollection _SegmentCollection;
        public System.Windows.Media.PathSegmentCollection SegmentCollection
        {
            get
            {
                return this._SegmentCollection;
            }
            set
            {
                this._SegmentCollection = value;
                OnPropertyChanged("SegmentCollection");
            }
        }

        public IList<DataPoint> Points { get; private set; }

        public InputPathInfo(double[] data)
        {
            Points = new List<DataPoint>();
            double x = 0;
            // The samples are spaced evenly so that the first lands on x=0 and the last on x=999.
            // For 4 samples, delta is 999/3 = 333, giving x = 0, 333, 666 and 999. A single sample
            // divides by zero, which yields an infinite delta, but only its point at x=0 is added.
            double delta = 999.0/(data.Length-1);

            for (int i = 0; i < data.Length; i++)
            {
                Points.Add(new DataPoint(x, data[i]));
                x += delta;
            }
        }
    }
}
