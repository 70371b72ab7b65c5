// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Core.Presentation.DataBinding.
namespace Slash.Unity.DataBind.Core.Presentation
{
    using System;
    using System.Collections.Generic;
    using Slash.Unity.DataBind.Core.Data;
    using Slash.Unity.DataBind.Core.Utils;
    using UnityEngine;

    public enum DataBindingType
    {
        Context,

        Provider,

        Constant
    }

    /// <summary>
    ///   Where a setter gets its value: a path on the context of the nearest ContextHolder in the
    ///   parents, a data provider, or a constant string.
    /// </summary>
    [Serializable]
    public class DataBinding
    {
        public DataBindingType Type;

        public string Path;

        public string Constant;

        public DataProvider Provider;

        private readonly List<object> watched = new List<object>();

        private ContextHolder holder;

        private object value;

        private bool contextValueFound;

        public event ValueChangedDelegate ValueChanged;

        /// <summary>
        ///   Whether the binding has a value yet (a context path waits for its context).
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                switch (this.Type)
                {
                    case DataBindingType.Constant:
                        return true;
                    case DataBindingType.Provider:
                        return this.Provider != null;
                    default:
                        return this.contextValueFound;
                }
            }
        }

        public object Value
        {
            get
            {
                switch (this.Type)
                {
                    case DataBindingType.Constant:
                        return this.Constant;
                    case DataBindingType.Provider:
                        return this.Provider != null ? this.Provider.Value : null;
                    default:
                        return this.value;
                }
            }
        }

        public void Init(GameObject gameObject)
        {
            this.Deinit();
            if (this.Type == DataBindingType.Provider && this.Provider != null)
            {
                this.Provider.ValueChanged += this.OnValueChanged;
            }
            else if (this.Type == DataBindingType.Context)
            {
                this.holder = gameObject.transform.GetComponentInParent<ContextHolder>();
                if (this.holder != null)
                {
                    this.holder.ContextChanged += this.OnSourceChanged;
                }
                this.UpdateContextValue();
            }
        }

        public void Deinit()
        {
            if (this.Provider != null)
            {
                this.Provider.ValueChanged -= this.OnValueChanged;
            }
            if (this.holder != null)
            {
                this.holder.ContextChanged -= this.OnSourceChanged;
                this.holder = null;
            }
            this.Unwatch();
            this.contextValueFound = false;
        }

        private void OnSourceChanged(object newValue)
        {
            var oldValue = this.value;
            var wasFound = this.contextValueFound;
            this.UpdateContextValue();
            if (this.contextValueFound && (!wasFound || !Equals(oldValue, this.value)))
            {
                this.OnValueChanged(this.value);
            }
        }

        /// <summary>
        ///   Reads the path again and listens to every Property and Collection on the way to the value.
        /// </summary>
        private void UpdateContextValue()
        {
            this.Unwatch();
            this.value = null;
            this.contextValueFound = false;
            if (this.holder == null || this.holder.Context == null)
            {
                return;
            }
            try
            {
                this.value = ReflectionUtils.GetValue(this.holder.Context, this.Path, this.watched);
                this.contextValueFound = true;
            }
            catch (InvalidOperationException e)
            {
                Debug.LogWarning(e.Message);
            }
            this.Watch(true);
        }

        private void Unwatch()
        {
            this.Watch(false);
            this.watched.Clear();
        }

        private void Watch(bool listen)
        {
            foreach (var source in this.watched)
            {
                var property = source as Property;
                var collection = source as Collection;
                if (property != null && listen)
                {
                    property.ValueChanged += this.OnSourceChanged;
                }
                else if (property != null)
                {
                    property.ValueChanged -= this.OnSourceChanged;
                }
                else if (listen)
                {
                    collection.ItemAdded += this.OnSourceChanged;
                    collection.ItemRemoved += this.OnSourceChanged;
                    collection.ClearedItems += this.OnClearedItems;
                }
                else
                {
                    collection.ItemAdded -= this.OnSourceChanged;
                    collection.ItemRemoved -= this.OnSourceChanged;
                    collection.ClearedItems -= this.OnClearedItems;
                }
            }
        }

        private void OnClearedItems()
        {
            this.OnSourceChanged(null);
        }

        private void OnValueChanged(object newValue)
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged(newValue);
            }
        }
    }
}
