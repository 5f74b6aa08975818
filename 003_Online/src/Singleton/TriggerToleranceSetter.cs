/*
 * Declares a bindable class with an empty constructor and no members.
 */
using GeneralItems.Classes;
using Online.ApplicationWide;
using System.Windows;

namespace Online.Singleton
{
    public class TriggerToleranceSetter : BindableBase
    {
        public TriggerToleranceSetter()
        {
        }

    }
}
