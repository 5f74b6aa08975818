using System.Windows.Controls;

namespace LibCustom1
{
    /// <summary>
    /// Toolbar push button. The toolbars place it, show or hide it and handle its Click.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
