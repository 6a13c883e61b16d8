using System.Collections;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// A set that enumerates in insertion order, even after removals: random picks index into it
    /// and skip the first entries on purpose (PooledUnitSprite.SpawnRandom), which a plain
    /// HashSet, reusing freed slots, would not keep stable.
    /// </summary>
    public class XNHashSet<T> : IEnumerable<T>
    {
        private readonly HashSet<T> members;
        private readonly List<T> order;

        public XNHashSet()
        {
            members = new HashSet<T>();
            order = new List<T>();
        }

        public XNHashSet(int capacity)
        {
            members = new HashSet<T>(capacity);
            order = new List<T>(capacity);
        }

        public int Count
        {
            get { return order.Count; }
        }

        /// <summary>
        /// Appends the item unless it is already present; false for a duplicate.
        /// </summary>
        public bool Add(T item)
        {
            if (!members.Add(item))
            {
                return false;
            }
            order.Add(item);
            return true;
        }

        public bool Contains(T item)
        {
            return members.Contains(item);
        }

        /// <summary>
        /// The remaining items keep their order; adding the item again puts it last.
        /// </summary>
        public bool Remove(T item)
        {
            if (!members.Remove(item))
            {
                return false;
            }
            order.Remove(item);
            return true;
        }

        public void Clear()
        {
            members.Clear();
            order.Clear();
        }

        /// <summary>
        /// A struct enumerator, so the per-frame foreach over the hero's abilities allocates
        /// nothing.
        /// </summary>
        public List<T>.Enumerator GetEnumerator()
        {
            return order.GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return order.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return order.GetEnumerator();
        }
    }
}
