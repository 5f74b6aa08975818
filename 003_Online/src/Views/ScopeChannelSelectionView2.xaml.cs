/*
 * Code-behind for a channel list: a right-click toggles the clicked member's group between
 * temporarily selected and not, and each selection change passes the full set of selected entries
 * to the main view model's measurement manager.
 */
using System.Collections;
using System.Windows.Controls;
using System.Windows.Input;
using Grouping.Interfaces;
using Online.ApplicationWide;

namespace Online.Views
{
    /// <summary>
    /// Interaction logic for ScopeChannelSelectionView2.xaml
    /// </summary>
    public partial class ScopeChannelSelectionView2
    {
        public ScopeChannelSelectionView2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only items whose data context is a group member have an effect, and the flag belongs to
        /// the member's channel group rather than the member itself.
        /// </summary>
        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListViewItem)
            {
                var i = sender as ListViewItem;
                if (i.DataContext is IGroupMember)
                {
                    (i.DataContext as IGroupMember).MyChannelGroup.IsTemporarySelected = !(i.DataContext as IGroupMember).MyChannelGroup.IsTemporarySelected;
                }
            }

            // Marking the preview event handled, even when nothing was toggled, stops it from
            // routing further, so the right-click does not go on to change the list's normal
            // selection.
            e.Handled = true;
        }

        private void deviceNameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView)
            {
                // The whole current selection is passed on, not just the items added or removed in
                // this change.
                IList selectedItems = (sender as ListView).SelectedItems;
                AppResources.MyMainViewModel.MyFakeMeasurementManager.UpdateSelection(selectedItems);
            }
        }
    }
}
