using System.Windows;
using SharedOnlineAndViewer.SplashScreen;

namespace Target.SplashScreenAndStyle
{
    /// <summary>
    /// The splash shown while the program starts; it shows the start's progress messages.
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        public SplashScreenWindow()
        {
            InitializeComponent();
            DataContext = MessageListener.Instance;
        }
    }
}
