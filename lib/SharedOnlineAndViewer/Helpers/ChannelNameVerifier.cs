using System;
using System.Collections.Generic;
using GeneralItems.Interfaces;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// Keeps the proper names of the channels unique. A channel holds one name at a time; its
    /// name is free again when it registers another one or when it is disposed.
    /// </summary>
    public static class ChannelNameVerifier
    {
        private static readonly object lockNames = new object();
        private static readonly Dictionary<string, object> owners = new Dictionary<string, object>();

        /// <summary>
        /// True when the name is free or already the requester's own; a null requester owns none.
        /// </summary>
        public static bool IsRegisterationPossible(string properName, object requester)
        {
            lock (lockNames)
            {
                object owner;
                return !owners.TryGetValue(properName, out owner) || (requester != null && owner == requester);
            }
        }

        /// <summary>
        /// Gives the name to the owner and frees the owner's previous name. A name held by
        /// another owner is refused, with the reason in registerInfo.
        /// </summary>
        public static bool RegisterName(string properName, object owner, ref string registerInfo)
        {
            lock (lockNames)
            {
                if (!IsRegisterationPossible(properName, owner))
                {
                    registerInfo = "The name " + properName + " is already in use";
                    return false;
                }
                Leave(owner);
                owners[properName] = owner;
            }
            IDisposeNotifier notifier = owner as IDisposeNotifier;
            if (notifier != null)
            {
                notifier.Disposing -= Owner_Disposing;
                notifier.Disposing += Owner_Disposing;
            }
            return true;
        }

        private static void Owner_Disposing(object sender, EventArgs e)
        {
            (sender as IDisposeNotifier).Disposing -= Owner_Disposing;
            lock (lockNames)
                Leave(sender);
        }

        private static void Leave(object owner)
        {
            List<string> names = new List<string>();
            foreach (KeyValuePair<string, object> entry in owners)
                if (entry.Value == owner)
                    names.Add(entry.Key);
            foreach (string name in names)
                owners.Remove(name);
        }
    }
}
