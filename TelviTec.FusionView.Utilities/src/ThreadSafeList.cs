using System.Collections;
using System.Collections.Generic;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// A list whose members lock it, so that threads can share it. Enumerating walks a snapshot,
    /// so the list may change meanwhile.
    /// </summary>
    public class ThreadSafeList<T> : IEnumerable<T>
    {
        private readonly List<T> _list = new List<T>();

        public int Count
        {
            get { lock (_list) return _list.Count; }
        }

        public void Add(T item)
        {
            lock (_list) _list.Add(item);
        }

        public bool Remove(T item)
        {
            lock (_list) return _list.Remove(item);
        }

        public bool Contains(T item)
        {
            lock (_list) return _list.Contains(item);
        }

        public void Clear()
        {
            lock (_list) _list.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> snapshot;
            lock (_list) snapshot = new List<T>(_list);
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
