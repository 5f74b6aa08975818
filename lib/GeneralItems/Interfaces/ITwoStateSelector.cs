namespace GeneralItems.Interfaces
{
    /// <summary>
    /// An item that can be selected or not.
    /// </summary>
    public interface ITwoStateSelector
    {
        bool IsSelectedItem { get; set; }
    }
}
