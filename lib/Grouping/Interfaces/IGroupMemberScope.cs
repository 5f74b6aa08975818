namespace Grouping.Interfaces
{
    /// <summary>
    /// A channel's own scale in one scope. The group sets it with the matching Override flag up,
    /// so that the change is not passed back to the group.
    /// </summary>
    public interface IGroupMemberScope
    {
        bool OverrideDivisionChangeNotificationForGroups { get; set; }

        bool OverridePositionChangeNotificationForGroups { get; set; }

        double MyDivisionEditable { get; set; }

        double MyPositionEditable { get; set; }
    }
}
