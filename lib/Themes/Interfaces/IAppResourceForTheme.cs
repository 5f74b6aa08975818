namespace Themes.Interfaces
{
    /// <summary>
    /// The program's side of the theme: recolours the scopes and channels when the theme manager
    /// switches to the print colours and back.
    /// </summary>
    public interface IAppResourceForTheme
    {
        void SetPrintTheme();

        void RevertPrintTheme();
    }
}
