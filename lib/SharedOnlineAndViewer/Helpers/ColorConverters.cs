namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// Converts between the WPF colours of the views and the WinForms colours of the plotting
    /// controls.
    /// </summary>
    public static class ColorConverters
    {
        public static System.Drawing.Color GetColor(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// An opaque grey of the given level, 0 black to 255 white.
        /// </summary>
        public static System.Windows.Media.Color GetGreyScaleMediaColor(int level)
        {
            byte value = (byte)level;
            return System.Windows.Media.Color.FromRgb(value, value, value);
        }
    }
}
