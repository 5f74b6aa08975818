using Zooming.Helpers;

namespace Zooming.Interfaces
{
    /// <summary>
    /// A view whose zoom steps are kept in the zoom history; it puts back what a step changed.
    /// </summary>
    public interface IZoomContainer
    {
        void UndoZoom(ZoomInternalOperation historyItem);
    }
}
