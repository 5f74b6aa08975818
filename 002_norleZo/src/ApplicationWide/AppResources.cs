using System.Windows.Threading;
using Ixvotix.PlotLab;

namespace norleZo.ApplicationWide
{
    /// <summary>
    /// The viewer's application-wide objects. The start sets MyDispatcher before it builds the
    /// main view model, whose constructor sets MyMainViewModel first.
    /// </summary>
    public class AppResources
    {
        #region Application Related
        public static BasicWindow MyMainWindow;

        public static Dispatcher MyDispatcher;

        public static MainViewModelMulti MyMainViewModel;

        /// <summary>
        /// The shared oscilloscope's control, set when that scope is built.
        /// </summary>
        public static Scope MyInvokeScope;
        #endregion Application Related
    }
}
