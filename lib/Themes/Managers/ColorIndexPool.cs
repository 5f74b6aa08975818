using System.Collections.Generic;

namespace Themes.Managers
{
    /// <summary>
    /// Which colour indices are handed out. A free index is the lowest one not taken, so freed
    /// colours are handed out again first. Thread safe.
    /// </summary>
    internal class ColorIndexPool
    {
        private readonly List<bool> taken = new List<bool>();

        public void Take(int index)
        {
            if (index < 0)
                return;
            lock (taken)
            {
                while (taken.Count <= index)
                    taken.Add(false);
                taken[index] = true;
            }
        }

        public int TakeFree()
        {
            lock (taken)
            {
                int index = taken.IndexOf(false);
                if (index < 0)
                {
                    index = taken.Count;
                    taken.Add(true);
                }
                else
                    taken[index] = true;
                return index;
            }
        }

        public void Free(int index)
        {
            lock (taken)
            {
                if (index >= 0 && index < taken.Count)
                    taken[index] = false;
            }
        }

        public void FreeAll()
        {
            lock (taken)
            {
                taken.Clear();
            }
        }
    }
}
