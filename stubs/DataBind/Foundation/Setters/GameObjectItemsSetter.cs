// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Foundation.Setters.GameObjectItemsSetter,
// in the form this project keeps (items exposed, OnAfterItemCreated called once the item's context is set).
namespace Slash.Unity.DataBind.Foundation.Setters
{
    using System.Collections.Generic;
    using Slash.Unity.DataBind.Core.Data;
    using Slash.Unity.DataBind.Core.Presentation;
    using UnityEngine;

    /// <summary>
    ///   Keeps one child game object per element of the bound collection, each with the element as the
    ///   context of its ContextHolder.
    /// </summary>
    public abstract class GameObjectItemsSetter<TBehaviour> : ComponentSingleSetter<TBehaviour, Collection>
        where TBehaviour : Component
    {
        public GameObject Prefab;

        protected List<Item> items = new List<Item>();

        private Collection collection;

        public class Item
        {
            public object Context;

            public GameObject GameObject;
        }

        protected virtual void OnAfterItemCreated(object itemContext, GameObject itemObject)
        {
        }

        protected virtual void OnItemDestroyed(object itemContext, GameObject itemObject)
        {
            Object.Destroy(itemObject);
        }

        protected override void OnValueChanged(Collection newValue)
        {
            if (this.collection != null)
            {
                this.collection.ItemAdded -= this.OnItemAdded;
                this.collection.ItemRemoved -= this.RemoveItem;
                this.collection.ClearedItems -= this.ClearItems;
            }
            this.ClearItems();
            this.collection = newValue;
            if (this.collection == null)
            {
                return;
            }
            this.collection.ItemAdded += this.OnItemAdded;
            this.collection.ItemRemoved += this.RemoveItem;
            this.collection.ClearedItems += this.ClearItems;
            foreach (var itemContext in this.collection)
            {
                this.OnItemAdded(itemContext);
            }
        }

        private void OnItemAdded(object itemContext)
        {
            var parent = this.Target != null ? this.Target.transform : this.transform;
            var itemObject = this.Prefab != null ? Object.Instantiate(this.Prefab, parent) : new GameObject("Item");
            if (this.Prefab == null)
            {
                itemObject.transform.parent = parent;
            }
            var holder = itemObject.GetComponent<ContextHolder>();
            if (holder == null)
            {
                holder = itemObject.AddComponent<ContextHolder>();
            }
            holder.Context = itemContext;
            this.items.Add(new Item { Context = itemContext, GameObject = itemObject });
            this.OnAfterItemCreated(itemContext, itemObject);
        }

        private void RemoveItem(object itemContext)
        {
            var item = this.items.Find(candidate => Equals(candidate.Context, itemContext));
            this.items.Remove(item);
            this.OnItemDestroyed(item.Context, item.GameObject);
        }

        private void ClearItems()
        {
            for (var i = this.items.Count - 1; i >= 0; --i)
            {
                this.RemoveItem(this.items[i].Context);
            }
        }
    }
}
