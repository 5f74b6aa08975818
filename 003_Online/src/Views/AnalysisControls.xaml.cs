/*
 * Code-behind for an analysis-controls view. It only loads its XAML, and no logic lives in this
 * class.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;




    using Online.Helpers;
    using Online.ApplicationWide;

    /// <summary>
    /// Interaction logic for AnalysisControls.xaml
    /// </summary>
    public partial class AnalysisControls : UserControl
    {
        public AnalysisControls()
        {
            InitializeComponent();
        }
    }
}
