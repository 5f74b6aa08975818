/*
 * Code-behind for an analysis settings view. It only loads its XAML and holds no logic.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;


    using Online.Helpers;


    /// <summary>
    /// Interaction logic for AnalysisSettings.xaml
    /// </summary>
    public partial class AnalysisSettings : UserControl
    {
        public AnalysisSettings()
        {
            InitializeComponent();
        }
    }
}
