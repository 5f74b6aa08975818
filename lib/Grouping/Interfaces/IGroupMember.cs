using GeneralItems.Classes;
using Measurements.Managers;

namespace Grouping.Interfaces
{
    /// <summary>
    /// A channel in a ChannelGroup. The group sets its coupling with
    /// OverrideChangeNotificationForGroups up, so that the change is not passed back; a
    /// measurement turned on or off reports back only if it changed.
    /// </summary>
    public interface IGroupMember
    {
        ChannelGroup MyChannelGroup { get; set; }

        bool OverrideChangeNotificationForGroups { get; set; }

        TwoStateSingleSelectableCollection MyCouplings { get; }

        MeasurementManager MyMeasurementManager { get; }

        IGroupMemberScope MySpatialScopeGroupMember { get; }

        IGroupMemberScope MySpectralScopeGroupMember { get; }
    }
}
