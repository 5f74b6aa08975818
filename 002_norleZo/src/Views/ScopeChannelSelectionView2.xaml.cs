/*
 * Code-behind for a channel-selection list. A right-button press on an item toggles the
 * temporary-selection flag of that item's channel group. Selection changes hand the list's full
 * set of selected items to the main view model's MyFakeMeasurementManager.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for ScopeChannelSelectionView2.xaml
    /// </summary>
    public partial class ScopeChannelSelectionView2 : UserControl
    {
        public ScopeChannelSelectionView2()
        {
            InitializeComponent();
        }

        private void OnListViewItemPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListViewItem)
            {
                ListViewItem aLBI = sender as ListViewItem;

                // Items whose context is not an IGroupMember are left alone; for members, the flag
                // is flipped on the channel group rather than on the item.
                if(aLBI.DataContext is Grouping.Interfaces.IGroupMember)
                {
                    (aLBI.DataContext as Grouping.Interfaces.IGroupMember).MyChannelGroup.IsTemporarySelected = !(aLBI.DataContext as Grouping.Interfaces.IGroupMember).MyChannelGroup.IsTemporarySelected;
                }
            }
            // Set on every press, even when the sender is not a ListViewItem, so the right-button
            // press stops here and goes no further as a routed event.
            e.Handled = true;
        }

        private void deviceNameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView)
            {
                // The whole current selection is passed on, not just the items added or removed in
                // e.
                System.Collections.IList iList = (sender as ListView).SelectedItems;
                norleZo.ApplicationWide.AppResources.MyMainViewModel.MyFakeMeasurementManager.UpdateSelection(iList);
            }
            

        }
    }
}
