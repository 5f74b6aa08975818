/*
 * Bindable state for one toolbar button, made of a width and a text visibility; Compact and
 * Massive switch between the two shared static widths, and the setters notify only on real
 * changes.
 */
using GeneralItems.Classes;
using System.Windows;

namespace Online.ViewControllers
{
    public class ToolBarVCBtn : BindableBase
    {
        public static double onWidth;
        public static double offWidth;

        /// <summary>
        /// Captures onWidth when the instance is created; later changes to onWidth reach a button
        /// only through Massive.
        /// </summary>
        private double _Width = onWidth;
        public double Width { get { return _Width; } set { if (_Width != value) { _Width = value; OnPropertyChanged("Width"); } } }

        private Visibility _TextVisiblity = Visibility.Visible;
        public Visibility TextVisiblity { get { return _TextVisiblity; } set { if (_TextVisiblity != value) { _TextVisiblity = value; OnPropertyChanged("TextVisiblity"); } } }
        
        public void Compact()
        {
            Width = offWidth;
            TextVisiblity = Visibility.Collapsed;
        }

        public void Massive()
        {
            Width = onWidth;
            TextVisiblity = Visibility.Visible;
        }
    }
}
