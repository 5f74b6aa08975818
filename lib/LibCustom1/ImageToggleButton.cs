using System.Windows.Controls.Primitives;

namespace LibCustom1
{
    /// <summary>
    /// Toolbar toggle button. The toolbars place it and show or hide it.
    /// </summary>
    public class ImageToggleButton : ToggleButton
    {
    }
}
