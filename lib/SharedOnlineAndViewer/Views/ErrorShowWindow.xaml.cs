using System.Windows;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Shows an error text, e.g. an exception that stopped the start.
    /// </summary>
    public partial class ErrorShowWindow : Window
    {
        public ErrorShowWindow(string error)
        {
            InitializeComponent();
            errorText.Text = error;
        }
    }
}
