using System.Windows;
using System.Windows.Controls;
using SharedOnlineAndViewer.Interfaces;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Shows the harmonics plot of the analysis that is its data context.
    /// </summary>
    public partial class AnalysisVisualAreaView2 : UserControl
    {
        public AnalysisVisualAreaView2()
        {
            InitializeComponent();
            DataContextChanged += AnalysisVisualAreaView2_DataContextChanged;
        }

        void AnalysisVisualAreaView2_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other context leaves the plot shown before in place.
            if (DataContext is IHarmonicAndSpectrumScopeContainer)
                host.Child = (DataContext as IHarmonicAndSpectrumScopeContainer).MyHarmonicScope;
        }
    }
}
