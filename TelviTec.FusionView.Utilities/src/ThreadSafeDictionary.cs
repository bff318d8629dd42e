using System.Collections.Generic;

namespace TelviTec.FusionView.Utilities
{
    /// <summary>
    /// A dictionary whose members lock it, so that threads can share it. Reading a missing key
    /// throws KeyNotFoundException, as Dictionary does.
    /// </summary>
    public class ThreadSafeDictionary<K, V>
    {
        private readonly Dictionary<K, V> _dictionary = new Dictionary<K, V>();

        public V this[K key]
        {
            get { lock (_dictionary) return _dictionary[key]; }
            set { lock (_dictionary) _dictionary[key] = value; }
        }

        public bool ContainsKey(K key)
        {
            lock (_dictionary) return _dictionary.ContainsKey(key);
        }

        public bool Remove(K key)
        {
            lock (_dictionary) return _dictionary.Remove(key);
        }

        public void Clear()
        {
            lock (_dictionary) _dictionary.Clear();
        }
    }
}
