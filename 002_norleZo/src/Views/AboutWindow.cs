namespace norleZo.Views
{
    /// <summary>
    /// The viewer's about window: the shared one, under the name the viewer's command uses.
    /// </summary>
    public class AboutWindow : SharedOnlineAndViewer.Views.AboutWindow
    {
    }
}
