namespace norleZo.Views
{
    /// <summary>
    /// The viewer's about window: the shared one, which names the running program and its
    /// version.
    /// </summary>
    public class AboutWindow : SharedOnlineAndViewer.Views.AboutWindow
    {
    }
}
