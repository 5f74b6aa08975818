/*
 * Hosts a preview control and keeps its MyScope pointed at the preview scope of the
 * AnalysisManager found in the preview's data context.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;

    

    using Online.Helpers;
    using Online.Inputs;


    /// <summary>
    /// Interaction logic for AnalysisMainOnlineView.xaml
    /// </summary>
    public partial class AnalysisMainOnlineView : UserControl
    {
        public AnalysisMainOnlineView()
        {
            InitializeComponent();

            this.DataContextChanged+=AnalysisMainViewerView_DataContextChanged;

            // The preview can get a new context either through inheritance from this control or on
            // its own, so both changes trigger the same refresh.
            this.PreviewAnalysis.DataContextChanged+=AnalysisMainViewerView_DataContextChanged;
        }

        void AnalysisMainViewerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Whichever event fired, the preview's own context is read. If it is not an
            // AnalysisManager, MyScope keeps its previous value.
            if(this.PreviewAnalysis.DataContext is AnalysisManager)
            {
                this.PreviewAnalysis.MyScope=(this.PreviewAnalysis.DataContext as AnalysisManager).MyPreviewScope;
            }
        }
    }
}
