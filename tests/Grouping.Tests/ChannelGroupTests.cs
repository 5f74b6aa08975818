/*
 * Checks ChannelGroup behaviour through a GroupingManager with four stub channels. Setting a
 * stub's MyChannelGroup makes it leave its old group and join the new one. Each stub also forwards
 * its MeasurementManager's resynch requests to its group. The tests cover how a vertical division
 * reaches a group's members and other temporarily selected groups, and how a measurement switched
 * off in one member is switched off only within that member's group.
 */
using System.Collections.ObjectModel;
using GeneralItems.Classes;
using Grouping.Interfaces;
using Measurements.Components.SingleChannel;
using Measurements.Managers;
using Xunit;

namespace Grouping.Tests
{
    public class ChannelGroupTests
    {
        /// <summary>
        /// Spatial scope stub that records, at each division set, whether the override flag was on,
        /// so a test can see the flag raised during the set and cleared after it.
        /// </summary>
        class Scope : IGroupMemberScope
        {
            public bool OverrideDivisionChangeNotificationForGroups { get; set; }
            public bool OverridePositionChangeNotificationForGroups { get; set; }
            public bool WasOverriddenWhenSet;
            double division;

            public double MyDivisionEditable
            {
                get { return division; }
                set { division = value; WasOverriddenWhenSet = OverrideDivisionChangeNotificationForGroups; }
            }

            public double MyPositionEditable { get; set; }
        }

        // Joins and leaves groups and reports measurement changes the way the programs' Channel does.
        class Member : IGroupMember
        {
            /// <summary>
            /// The current group; the MyChannelGroup setter keeps group membership in step with
            /// this field.
            /// </summary>
            ChannelGroup group;
            public readonly Scope Spatial = new Scope();

            public Member()
            {
                // Forwards each requirement change of this member's measurements to its group, if
                // it has one; the measurement test depends on this to spread the change.
                MyMeasurementManager.MeasurementResynchRequest += (s, e) =>
                {
                    if (group != null)
                        group.UpdateMeasurement(e.IsRequired, e.MyType);
                };
            }

            public ChannelGroup MyChannelGroup
            {
                get { return group; }
                set
                {
                    // Leaving the old group before joining the new one keeps a member out of two
                    // groups at once; assigning the same group removes the member and adds it
                    // back.
                    if (group != null)
                        group.RemoveItemFromGroup(this);
                    group = value;
                    if (group != null)
                        group.AddItemToGroup(this);
                }
            }

            public bool OverrideChangeNotificationForGroups { get; set; }
            public TwoStateSingleSelectableCollection MyCouplings { get; }
            public MeasurementManager MyMeasurementManager { get; } = new MeasurementManager();
            public IGroupMemberScope MySpatialScopeGroupMember { get { return Spatial; } }
            public IGroupMemberScope MySpectralScopeGroupMember { get { return null; } }
        }

        readonly ObservableCollection<Member> channels = new ObservableCollection<Member>();
        readonly GroupingManager<Member> manager;
        readonly Member a = new Member(), b = new Member(), c = new Member(), d = new Member();

        /// <summary>
        /// The manager is created before the channels are added so it sees each Add; the tests
        /// expect every channel to have a group of its own at once, since a.MyChannelGroup is used
        /// without being set.
        /// </summary>
        public ChannelGroupTests()
        {
            manager = new GroupingManager<Member>(channels);
            channels.Add(a);
            channels.Add(b);
            channels.Add(c);
            channels.Add(d);
        }

        [Fact]
        public void DivisionGoesToTheGroupAndTheOtherTemporarilySelectedGroups()
        {
            // b joins a's group, while c and d keep their own groups.
            b.MyChannelGroup = a.MyChannelGroup;
            a.MyChannelGroup.IsTemporarySelected = true;
            c.MyChannelGroup.IsTemporarySelected = true;

            a.MyChannelGroup.UpdateVerticalSpatialDivisions(new DoublePrePostFormat { MyValue = 5 });
            // a and b get 5 as members of the group, c gets 5 as another temporarily selected
            // group, and d stays at 0.
            Assert.Equal(new double[] { 5, 5, 5, 0 }, new[] { a.Spatial.MyDivisionEditable, b.Spatial.MyDivisionEditable, c.Spatial.MyDivisionEditable, d.Spatial.MyDivisionEditable });
            Assert.True(c.Spatial.WasOverriddenWhenSet);
            // The override flag was on while c's division was set and is off again afterwards.
            Assert.False(c.Spatial.OverrideDivisionChangeNotificationForGroups);

            // With IsTempGroupChanger off, only the group's own members follow, so c keeps 5.
            manager.IsTempGroupChanger = false;
            a.MyChannelGroup.UpdateVerticalSpatialDivisions(new DoublePrePostFormat { MyValue = 2 });
            Assert.Equal(new double[] { 2, 2, 5 }, new[] { a.Spatial.MyDivisionEditable, b.Spatial.MyDivisionEditable, c.Spatial.MyDivisionEditable });
        }

        [Fact]
        public void MeasurementTurnedOffInOneMemberIsTurnedOffInTheGroup()
        {
            b.MyChannelGroup = a.MyChannelGroup;

            // Switching THD off raises a resynch request, which a's stub forwards to the shared
            // group, turning THD off in b.
            a.MyMeasurementManager.MyTHD.IsRequired = false;

            Assert.False(b.MyMeasurementManager.MyTHD.IsRequired);
            Assert.True(b.MyMeasurementManager.MyFreq.IsRequired);
            // c is in another group and keeps THD, and Freq in b is left untouched.
            Assert.True(c.MyMeasurementManager.MyTHD.IsRequired);
        }
    }
}
