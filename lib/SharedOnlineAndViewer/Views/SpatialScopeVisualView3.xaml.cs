using System.Windows;
using System.Windows.Controls;
using GeneralItems.Interfaces;
using SharedOnlineAndViewer.Interfaces;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Shows the plot of the program's shared spatial scope; its data context is the main view model.
    /// </summary>
    public partial class SpatialScopeVisualView3 : UserControl
    {
        public SpatialScopeVisualView3()
        {
            InitializeComponent();
            DataContextChanged += SpatialScopeVisualView3_DataContextChanged;
        }

        void SpatialScopeVisualView3_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other context leaves the plot shown before in place.
            IMainViewModelItemsGetter mainViewModel = DataContext as IMainViewModelItemsGetter;
            if (mainViewModel != null && mainViewModel.MySharedSpatialScopeGetter is IScopeContainer)
                host.Child = (mainViewModel.MySharedSpatialScopeGetter as IScopeContainer).MyScope;
        }
    }
}
