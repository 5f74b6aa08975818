/*
 * Lets a slider's thumb start dragging when the pointer moves onto it with the left button already
 * held down. The constructor forces the slider's template to apply so that its track and thumb
 * exist, then hooks the thumb's MouseEnter event, whose handler raises a synthetic
 * left-button-down on the thumb.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for PlayBaseSettingsBaseView.xaml
    /// </summary>
    public partial class PlayBaseSettingsBaseView : UserControl
    {
        private norleZo.Player.TimeTracker tracker;
        private volatile bool isChanged = false;
        private Object changeLock = new Object();
        private volatile bool isInternalChange = false;
        public PlayBaseSettingsBaseView()
        {
            InitializeComponent();
            // ApplyTemplate must run before FindName, because until then the template parts are
            // not created and the lookup of PART_Track yields null.
            slider.ApplyTemplate();
            System.Windows.Controls.Primitives.Thumb thumb = (slider.Template.FindName("PART_Track", slider) as System.Windows.Controls.Primitives.Track).Thumb;
            thumb.MouseEnter += new System.Windows.Input.MouseEventHandler(thumb_MouseEnter);
        }

        private void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // Requiring no current capture keeps this from firing while another element, or the
            // thumb itself mid-drag, already owns the mouse.
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured == null)
            {
                MouseButtonEventArgs args = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                args.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
                (sender as System.Windows.Controls.Primitives.Thumb).RaiseEvent(args);
            }
        }


    }

}
