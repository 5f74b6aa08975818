using System;
using System.Windows.Threading;
using GeneralItems.Classes;
using SharedOnlineAndViewer.Interfaces;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// The plot settings of a program; the program's shared resource applies them to its plots.
    /// </summary>
    [Serializable]
    public class PlotSettingsViewModel : BindableBase
    {
        [NonSerialized]
        private ISharedResource myResource;
        [NonSerialized]
        private Dispatcher myDispatcher;

        public PlotSettingsViewModel(ISharedResource resource, Dispatcher dispatcher)
        {
            myResource = resource;
            myDispatcher = dispatcher;
        }

        /// <summary>
        /// Applies the settings, restored or default, to the plots on the dispatcher's thread.
        /// </summary>
        public void DeSerialize(PlotSettingsViewModel source)
        {
            if (myResource == null)
                return;
            if (myDispatcher == null || myDispatcher.CheckAccess())
                myResource.ChangePlotSettings();
            else
                myDispatcher.Invoke(new Action(myResource.ChangePlotSettings));
        }
    }
}
