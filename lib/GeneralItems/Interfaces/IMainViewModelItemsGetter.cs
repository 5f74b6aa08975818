namespace GeneralItems.Interfaces
{
    /// <summary>
    /// Marks a program's main view model.
    /// </summary>
    public interface IMainViewModelItemsGetter
    {
    }
}
