using System;
using System.Collections.Generic;

namespace SQLCore
{
    /// <summary>
    /// The process-wide store in which the rolling types keep each value's running state between
    /// rows, under its Guid. Every member takes one lock, so concurrent sessions can share it.
    /// </summary>
    public class ThreadSafeDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        readonly object sync = new object();

        public bool ContainsKey(TKey key)
        {
            lock (sync) return items.ContainsKey(key);
        }

        /// <summary>The getter throws for a missing key; the setter adds or replaces.</summary>
        public TValue this[TKey key]
        {
            get { lock (sync) return items[key]; }
            set { lock (sync) items[key] = value; }
        }

        /// <summary>Removes the key; a missing key is no error.</summary>
        public void Remove(TKey key)
        {
            lock (sync) items.Remove(key);
        }
    }
}
