// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Core.Data.Collection.
namespace Slash.Unity.DataBind.Core.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    ///   A list that tells its listeners when items are added, removed or cleared.
    /// </summary>
    public abstract class Collection : IEnumerable
    {
        public event Action ClearedItems;

        public event Action<object> ItemAdded;

        public event Action<object> ItemRemoved;

        public abstract int Count { get; }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetItems();
        }

        protected abstract IEnumerator GetItems();

        protected void OnClearedItems()
        {
            if (this.ClearedItems != null)
            {
                this.ClearedItems();
            }
        }

        protected void OnItemAdded(object item)
        {
            if (this.ItemAdded != null)
            {
                this.ItemAdded(item);
            }
        }

        protected void OnItemRemoved(object item)
        {
            if (this.ItemRemoved != null)
            {
                this.ItemRemoved(item);
            }
        }
    }

    public class Collection<T> : Collection, IEnumerable<T>
    {
        private readonly List<T> items;

        public Collection()
        {
            this.items = new List<T>();
        }

        public Collection(IEnumerable<T> items)
        {
            this.items = new List<T>(items);
        }

        public override int Count
        {
            get { return this.items.Count; }
        }

        public T this[int index]
        {
            get { return this.items[index]; }
        }

        public void Add(T item)
        {
            this.items.Add(item);
            this.OnItemAdded(item);
        }

        public bool Remove(T item)
        {
            if (!this.items.Remove(item))
            {
                return false;
            }
            this.OnItemRemoved(item);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = this.items[index];
            this.items.RemoveAt(index);
            this.OnItemRemoved(item);
        }

        public void Clear()
        {
            this.items.Clear();
            this.OnClearedItems();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        protected override IEnumerator GetItems()
        {
            return this.items.GetEnumerator();
        }
    }
}
