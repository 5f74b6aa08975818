/*
 * Holds a WPF control together with an integer priority level.
 */
using System.Windows.Controls;

namespace norleZo.ViewControllers
{
    public class ControlPriorityHandler
    {
        public Control MyControl { get; set; }
        public int PriorityLevel { get; set; }
    }
}
