namespace GeneralItems.Interfaces
{
    /// <summary>
    /// A named item that can be selected or not.
    /// </summary>
    public interface ITwoStateSelector
    {
        string MyName { get; set; }

        bool IsSelectedItem { get; set; }
    }
}
