using System.Windows;
using System.Windows.Controls;
using GeneralItems.Interfaces;
using SharedOnlineAndViewer.Interfaces;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Shows the plot of the program's shared spectrum scope; its data context is the main view model.
    /// </summary>
    public partial class SpectralScopeVisualView3 : UserControl
    {
        public SpectralScopeVisualView3()
        {
            InitializeComponent();
            DataContextChanged += SpectralScopeVisualView3_DataContextChanged;
        }

        void SpectralScopeVisualView3_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other context leaves the plot shown before in place.
            IMainViewModelItemsGetter mainViewModel = DataContext as IMainViewModelItemsGetter;
            if (mainViewModel != null && mainViewModel.MySharedSpectralScopeGetter is IScopeContainer)
                host.Child = (mainViewModel.MySharedSpectralScopeGetter as IScopeContainer).MyScope;
        }
    }
}
