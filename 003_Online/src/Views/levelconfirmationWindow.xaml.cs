/*
 * A confirmation dialog owned by the main window that shows one of two warnings in RedText, chosen
 * by isZero, and reports true when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Online.Views
{
    /// <summary>
    /// Interaction logic for LevelConfirmationWindow.xaml
    /// </summary>
    public partial class LevelConfirmationWindow : Window
    {
        private string Text0 = "Make sure that the current on all channels is zero!";
        private string TextOther = "Make sure all channels are configured at specified current";
        public LevelConfirmationWindow(bool isZero)
        {
            InitializeComponent();

            // Reads Application.Current, so an application object must exist when the dialog is
            // constructed.
            Owner = Application.Current.MainWindow;

            if (isZero) RedText.Text = Text0;
            else RedText.Text = TextOther;
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been shown with ShowDialog.
            DialogResult = true;
            Close();
        }
    }
}
