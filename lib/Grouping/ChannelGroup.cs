/*
 * Holds a locked list of members and writes group-wide settings into each of them. Scale changes
 * go through Spread, which applies them to this group and, while it is temporarily selected and
 * its manager allows it, to every other temporarily selected group; coupling and measurement
 * changes stay in this group. Every loop walks a copy taken by Members, so members may join or
 * leave meanwhile, and the list lock is not held while member setters run.
 */
using System;
using System.Collections.Generic;
using GeneralItems.Classes;
using Grouping.Interfaces;
using Measurements.Components.SingleChannel.BaseClass;

namespace Grouping
{
    /// <summary>
    /// Channels that share one vertical scale, one coupling and the same measurements: a change a
    /// member reports is set in every member. Division and position go on to the other
    /// temporarily selected groups too.
    /// </summary>
    public class ChannelGroup : BindableBase, IChannelGroup
    {
        private readonly List<IGroupMember> members = new List<IGroupMember>();
        /// <summary>
        /// Used only in Spread, and only when IsTemporarySelected is true, so a group that is never
        /// selected never touches it.
        /// </summary>
        private readonly ITemporaryGroups manager;
        private bool _IsTemporarySelected;

        internal ChannelGroup(ITemporaryGroups manager)
        {
            this.manager = manager;
        }

        public bool IsTemporarySelected
        {
            get { return _IsTemporarySelected; }
            set
            {
                // Notifies only on an actual change, so setting the same value twice raises
                // PropertyChanged once.
                if (_IsTemporarySelected != value)
                {
                    _IsTemporarySelected = value;
                    OnPropertyChanged("IsTemporarySelected");
                }
            }
        }

        public void AddItemToGroup(IGroupMember member)
        {
            lock (members)
            {
                // Contains makes adding idempotent: a member already present, by Equals, is not
                // added a second time.
                if (!members.Contains(member))
                    members.Add(member);
            }
        }

        public void RemoveItemFromGroup(IGroupMember member)
        {
            lock (members)
            {
                members.Remove(member);
            }
        }

        #region Scale

        public void UpdateVerticalSpatialDivisions(DoublePrePostFormat division)
        {
            // Only the number is passed on; the prefix and postfix of the division are not used.
            double value = division.MyValue;
            Spread(group => group.SetDivision(member => member.MySpatialScopeGroupMember, value));
        }

        public void UpdateVerticalSpatialPosition(double position)
        {
            Spread(group => group.SetPosition(member => member.MySpatialScopeGroupMember, position));
        }

        public void UpdateVerticalSpectralDivisions(DoublePrePostFormat division)
        {
            double value = division.MyValue;
            Spread(group => group.SetDivision(member => member.MySpectralScopeGroupMember, value));
        }

        public void UpdateVerticalSpectralPosition(double position)
        {
            Spread(group => group.SetPosition(member => member.MySpectralScopeGroupMember, position));
        }

        /// <summary>
        /// Applies a change to this group and, when this group is temporarily selected and the
        /// manager passes changes on, to the other temporarily selected groups.
        /// </summary>
        private void Spread(Action<ChannelGroup> apply)
        {
            // Example: groups A and B are temporarily selected, C is not, and IsTempGroupChanger
            // is true; a change made in A is applied to A, then to B, and never to C. If A itself
            // is not selected, only A changes.
            apply(this);
            if (IsTemporarySelected && manager.IsTempGroupChanger)
            {
                foreach (ChannelGroup other in manager.GetTemporarySelectedGroups())
                {
                    // Skips this group, which was already changed above, so no group gets the
                    // change twice.
                    if (other != this)
                        apply(other);
                }
            }
        }

        private void SetDivision(Func<IGroupMember, IGroupMemberScope> scopeOf, double division)
        {
            foreach (IGroupMember member in Members())
            {
                IGroupMemberScope scope = scopeOf(member);
                // Members without a scope of this kind are skipped rather than failing.
                if (scope == null)
                    continue;
                // The override flag is set only around the single assignment and cleared right
                // after it, member by member.
                scope.OverrideDivisionChangeNotificationForGroups = true;
                scope.MyDivisionEditable = division;
                scope.OverrideDivisionChangeNotificationForGroups = false;
            }
        }

        private void SetPosition(Func<IGroupMember, IGroupMemberScope> scopeOf, double position)
        {
            foreach (IGroupMember member in Members())
            {
                IGroupMemberScope scope = scopeOf(member);
                if (scope == null)
                    continue;
                scope.OverridePositionChangeNotificationForGroups = true;
                scope.MyPositionEditable = position;
                scope.OverridePositionChangeNotificationForGroups = false;
            }
        }

        #endregion

        /// <summary>
        /// Selects the coupling of the given index in every member.
        /// </summary>
        public void UpdateCoupling(int couplingIndex)
        {
            foreach (IGroupMember member in Members())
            {
                member.OverrideChangeNotificationForGroups = true;
                // couplingIndex must lie inside MyItems; only the chosen item is set selected
                // here.
                member.MyCouplings.MyItems[couplingIndex].IsSelected = true;
                member.OverrideChangeNotificationForGroups = false;
            }
        }

        /// <summary>
        /// Turns the measurement of the given class on or off in every member.
        /// </summary>
        public void UpdateMeasurement(bool isRequired, Type measurementType)
        {
            foreach (IGroupMember member in Members())
            {
                List<Measurement> measurements = member.MyMeasurementManager.MyMeasurements;
                for (int i = 0; i < measurements.Count; i++)
                {
                    // Exact type match: a measurement of a derived class is not changed.
                    if (measurements[i].GetType() == measurementType)
                        measurements[i].IsRequired = isRequired;
                }
            }
        }

        private List<IGroupMember> Members()
        {
            lock (members)
            {
                return new List<IGroupMember>(members);
            }
        }
    }
}
