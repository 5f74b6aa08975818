using System.Windows.Controls;

namespace SharedOnlineAndViewer.Interfaces
{
    /// <summary>
    /// Gives a trigger control the data context it binds to.
    /// </summary>
    public interface ITriggerDataContextSetter
    {
        void SetTriggerDataContext(Control control);
    }
}
