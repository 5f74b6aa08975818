using System.Windows;
using System.Windows.Forms.Integration;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Places a WPF element (the trigger slider, the spectral header) among the WinForms child
    /// controls of a plotting control.
    /// </summary>
    public class WinformHost : ElementHost
    {
        public WinformHost(UIElement element)
        {
            Child = element;
        }
    }
}
