// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Core.Presentation.DataProvider.
namespace Slash.Unity.DataBind.Core.Presentation
{
    using Slash.Unity.DataBind.Core.Data;
    using UnityEngine;

    /// <summary>
    ///   A component that computes a value from its own bindings and tells the bindings on it when
    ///   the value changes.
    /// </summary>
    public abstract class DataProvider : MonoBehaviour
    {
        public event ValueChangedDelegate ValueChanged;

        public abstract object Value { get; }

        /// <summary>
        ///   Called when one of the provider's bindings changes.
        /// </summary>
        protected abstract void UpdateValue();

        protected void AddBinding(DataBinding binding)
        {
            binding.Init(this.gameObject);
            binding.ValueChanged += this.OnBindingValueChanged;
        }

        protected void OnValueChanged(object newValue)
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged(newValue);
            }
        }

        private void OnBindingValueChanged(object newValue)
        {
            this.UpdateValue();
        }
    }
}
