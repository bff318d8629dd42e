/*
 * All counts sit in one SortedDictionary that every member locks, so Add, Remove and Log may run
 * on different threads, finalizer threads included, and Log lists the names in sorted order.
 */
using System.Collections.Generic;
using System.Text;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// Counts live objects by name, for finding leaks: constructors call Add, finalizers Remove,
    /// and Log writes the counts.
    /// </summary>
    public static class ObjectCounter
    {
        private static readonly SortedDictionary<string, int> _counts = new SortedDictionary<string, int>();

        public static void Add(string name)
        {
            lock (_counts)
            {
                int count;
                // TryGetValue leaves count at 0 for an unseen name, so a first Add stores 1 and a
                // Remove before any Add stores -1.
                _counts.TryGetValue(name, out count);
                _counts[name] = count + 1;
            }
        }

        public static void Remove(string name)
        {
            lock (_counts)
            {
                int count;
                _counts.TryGetValue(name, out count);
                _counts[name] = count - 1;
            }
        }

        public static void Log()
        {
            StringBuilder text = new StringBuilder("Live objects:");
            // Only the text is built under the lock; the log write happens after the lock is
            // released.
            lock (_counts)
                foreach (KeyValuePair<string, int> pair in _counts)
                    text.AppendFormat(" {0}={1}", pair.Key, pair.Value);
            Logger.GetInstance().WriteInfo("{0}", text);
        }
    }
}
