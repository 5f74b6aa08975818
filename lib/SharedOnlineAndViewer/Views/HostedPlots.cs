using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Media;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// The plots are WinForms controls hosted in the views, which a render of the WPF area leaves
    /// blank; this draws each visible one over such a render, at its place in the area.
    /// </summary>
    public static class HostedPlots
    {
        public static void Draw(FrameworkElement area, System.Drawing.Graphics g)
        {
            Draw(area, area, g);
        }

        private static void Draw(DependencyObject element, FrameworkElement area, System.Drawing.Graphics g)
        {
            WindowsFormsHost host = element as WindowsFormsHost;
            if (host != null)
            {
                System.Windows.Forms.Control control = host.Child;
                if (control != null && host.IsVisible && control.Width > 0 && control.Height > 0)
                {
                    Point at = host.TranslatePoint(new Point(0, 0), area);
                    using (System.Drawing.Bitmap part = new System.Drawing.Bitmap(control.Width, control.Height))
                    {
                        control.DrawToBitmap(part, new System.Drawing.Rectangle(0, 0, control.Width, control.Height));
                        g.DrawImage(part, new System.Drawing.Rectangle((int)at.X, (int)at.Y, (int)host.ActualWidth, (int)host.ActualHeight));
                    }
                }
                return;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                Draw(VisualTreeHelper.GetChild(element, i), area, g);
        }
    }
}
