/*
 * Code-behind for a settings view. It only loads its XAML, so all behaviour comes from markup and
 * bindings.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using Online.Helpers;
    using Online.Inputs;

    /// <summary>
    /// Interaction logic for AllScopeSettingsView.xaml
    /// </summary>
    public partial class AllScopeSettingsView : UserControl
    {
        public AllScopeSettingsView()
        {
            InitializeComponent();
        }
    }
}
