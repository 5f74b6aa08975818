using System.Collections.Generic;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// Hands out the one-based channel indices; an index left by its channel is handed out again.
    /// </summary>
    public static class ChannelIndexFinder
    {
        private static readonly Dictionary<object, short> indices = new Dictionary<object, short>();

        /// <summary>
        /// The lowest index no other channel holds; a channel asking again keeps its own.
        /// </summary>
        public static short GetNewIndex(object owner)
        {
            lock (indices)
            {
                short index;
                if (indices.TryGetValue(owner, out index))
                    return index;
                index = 1;
                while (indices.ContainsValue(index))
                    index++;
                indices.Add(owner, index);
                return index;
            }
        }

        public static void Leave(object owner)
        {
            lock (indices)
                indices.Remove(owner);
        }
    }
}
