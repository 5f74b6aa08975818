using System.Windows;

namespace SharedOnlineAndViewer.SplashScreen
{
    /// <summary>
    /// Shows and closes the splash window the start hands over.
    /// </summary>
    public static class Splasher
    {
        public static Window Splash { get; set; }

        public static void ShowSplash()
        {
            if (Splash != null)
                Splash.Show();
        }

        /// <summary>
        /// Closing raises the window's Closed event, on which the start shows its main window.
        /// </summary>
        public static void CloseSplash()
        {
            if (Splash != null)
                Splash.Close();
        }
    }
}
