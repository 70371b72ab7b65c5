// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Foundation.Setters.SingleSetter.
namespace Slash.Unity.DataBind.Foundation.Setters
{
    using Slash.Unity.DataBind.Core.Presentation;
    using Slash.Unity.DataBind.Core.Utils;
    using UnityEngine;

    /// <summary>
    ///   Sets something from one data binding: each new value of the binding, and its current value
    ///   on enable, goes to OnValueChanged, converted to T.
    /// </summary>
    public abstract class SingleSetter<T> : MonoBehaviour
    {
        public DataBinding Data = new DataBinding();

        protected virtual void Awake()
        {
            this.AddBinding(this.Data);
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
            this.Data.ValueChanged += this.OnObjectValueChanged;
            if (this.Data.IsInitialized)
            {
                this.OnObjectValueChanged(this.Data.Value);
            }
        }

        protected virtual void OnDisable()
        {
            this.Data.ValueChanged -= this.OnObjectValueChanged;
        }

        protected virtual void OnDestroy()
        {
            this.RemoveBinding(this.Data);
        }

        protected void AddBinding(DataBinding binding)
        {
            binding.Init(this.gameObject);
        }

        protected void RemoveBinding(DataBinding binding)
        {
            binding.Deinit();
        }

        protected abstract void OnValueChanged(T newValue);

        private void OnObjectValueChanged(object newValue)
        {
            var value = ReflectionUtils.ConvertValue(newValue, typeof(T));
            this.OnValueChanged(value == null ? default(T) : (T)value);
        }
    }
}
