namespace SharedOnlineAndViewer.Interfaces
{
    /// <summary>
    /// Carries the identifier text an operation names it by.
    /// </summary>
    public interface IIdentifierTextContainer
    {
        string IdentifierText { get; }
    }
}
