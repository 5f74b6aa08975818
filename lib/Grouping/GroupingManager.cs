using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Grouping.Interfaces;

namespace Grouping
{
    /// <summary>
    /// Gives every channel that is connected a group of its own. The groups temporarily selected
    /// by the user move their scale together: a vertical division or position set in one of them
    /// is set in the others too, while IsTempGroupChanger is true.
    /// </summary>
    public class GroupingManager<T> : ITemporaryGroups where T : IGroupMember
    {
        private readonly ObservableCollection<T> channels;

        public GroupingManager(ObservableCollection<T> channels)
        {
            this.channels = channels;
            channels.CollectionChanged += Channels_CollectionChanged;
            for (int i = 0; i < channels.Count; i++)
                GiveGroup(channels[i]);
        }

        /// <summary>
        /// Set false while a change is made to every group one by one, so that it is not also
        /// passed on to the temporarily selected groups.
        /// </summary>
        public bool IsTempGroupChanger { get; set; } = true;

        private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
                return;
            foreach (T channel in e.NewItems)
                GiveGroup(channel);
        }

        private void GiveGroup(T channel)
        {
            if (channel != null && channel.MyChannelGroup == null)
                channel.MyChannelGroup = new ChannelGroup(this);
        }

        IEnumerable<ChannelGroup> ITemporaryGroups.GetTemporarySelectedGroups()
        {
            List<ChannelGroup> groups = new List<ChannelGroup>();
            for (int i = 0; i < channels.Count; i++)
            {
                ChannelGroup group = channels[i].MyChannelGroup;
                if (group != null && group.IsTemporarySelected && !groups.Contains(group))
                    groups.Add(group);
            }
            return groups;
        }
    }

    /// <summary>
    /// What a group asks of its manager.
    /// </summary>
    internal interface ITemporaryGroups
    {
        bool IsTempGroupChanger { get; }

        IEnumerable<ChannelGroup> GetTemporarySelectedGroups();
    }
}
