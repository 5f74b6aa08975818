/*
 * One coupling a channel can select. Setting its coupling type also renames it with that type's
 * enum description, so the shown name matches the type.
 */
using System;
using GeneralItems.Classes;
using GeneralItems.Enums;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// One selectable coupling of a channel's coupling list.
    /// </summary>
    [Serializable]
    public class Coupling : TwoStateSelectUnselectEvent
    {
        private CouplingType _MyCouplingType;

        public CouplingType MyCouplingType
        {
            get { return _MyCouplingType; }
            set
            {
                _MyCouplingType = value;
                MyName = value.GetEnumDescription();
                OnPropertyChanged("MyCouplingType");
            }
        }
    }
}
