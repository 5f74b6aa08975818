using System;
using System.Windows;

namespace GeneralItems.Classes
{
    /// <summary>
    /// The content of a message box: caption, message and buttons.
    /// </summary>
    public class WPFMessageBoxViewModel
    {
        public WPFMessageBoxViewModel(string caption, string message, MessageBoxButton button)
        {
            MyCaption = caption;
            MyMessage = message;
            MyButton = button;
        }

        public string MyCaption { get; private set; }

        public string MyMessage { get; private set; }

        public MessageBoxButton MyButton { get; private set; }
    }
}
