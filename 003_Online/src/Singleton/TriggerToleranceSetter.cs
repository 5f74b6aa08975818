using GeneralItems.Resources;
using Online.ViewModel.SoftwareConfiguration;
using GeneralItems.Classes;
using Online.ApplicationWide;
using System.Windows;
using Online.ViewModel.Acquire;
using GeneralItems.FlagsAndLocks;

namespace Online.Singleton
{
    /// <summary>
    /// Carries no state of its own; only the BindableBase behaviour.
    /// </summary>
    public class TriggerToleranceSetter : BindableBase
    {
        public TriggerToleranceSetter()
        {
        }

    }
}
