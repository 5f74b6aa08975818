namespace GeneralItems.Interfaces
{
    /// <summary>
    /// A program's main view model, handing out the views that take part in zooming.
    /// </summary>
    public interface IMainViewModelItemsGetter
    {
        object MySharedSpatialScopeGetter { get; }
        object MySharedSpectralScopeGetter { get; }
        object MyAnalaysisManagerGetter { get; }
    }
}
