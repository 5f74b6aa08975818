/*
 * Keeps an embedded scope view's MyScope in step with that view's data context. The control's own
 * DataContextChanged event and the inner scopeView's event run the same lookup. An IScopeContainer
 * supplies MyScope, and an IHarmonicAndSpectrumScopeContainer supplies MyPreviewScope.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for PlayPreviewView.xaml
    /// </summary>
    public partial class PlayPreviewView : UserControl
    {
        public PlayPreviewView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(Main_DataContextChanged);
            // Hooking the inner view as well catches a context that is set directly on scopeView,
            // which would not raise this control's own event.
            scopeView.DataContextChanged += new DependencyPropertyChangedEventHandler(scopeView_DataContextChanged);
        }

        void scopeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context that is neither an IScopeContainer nor the analysis manager (whose preview
            // plot is shown) leaves MyScope as it was.
            if(scopeView.DataContext is SharedOnlineAndViewer.Interfaces.IScopeContainer)
                scopeView.MyScope = (scopeView.DataContext as SharedOnlineAndViewer.Interfaces.IScopeContainer).MyScope;
            else if (scopeView.DataContext is SharedOnlineAndViewer.Interfaces.IHarmonicAndSpectrumScopeContainer)
                scopeView.MyScope = (scopeView.DataContext as SharedOnlineAndViewer.Interfaces.IHarmonicAndSpectrumScopeContainer).MyPreviewScope;
        }

        /// <summary>
        /// Inspects scopeView.DataContext rather than e.NewValue, so the scope is taken from
        /// whatever context the inner view actually holds.
        /// </summary>
        void Main_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A context that implements both interfaces takes the IScopeContainer branch, because
            // that test comes first.
            if (scopeView.DataContext is SharedOnlineAndViewer.Interfaces.IScopeContainer)
                scopeView.MyScope = (scopeView.DataContext as SharedOnlineAndViewer.Interfaces.IScopeContainer).MyScope;
            else if (scopeView.DataContext is SharedOnlineAndViewer.Interfaces.IHarmonicAndSpectrumScopeContainer)
                scopeView.MyScope = (scopeView.DataContext as SharedOnlineAndViewer.Interfaces.IHarmonicAndSpectrumScopeContainer).MyPreviewScope;
        }
    }
}
