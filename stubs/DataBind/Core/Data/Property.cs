// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Core.Data.Property.
namespace Slash.Unity.DataBind.Core.Data
{
    using System.Collections.Generic;

    public delegate void ValueChangedDelegate(object newValue);

    /// <summary>
    ///   A value holder that tells its listeners when the value changes.
    /// </summary>
    public abstract class Property
    {
        public event ValueChangedDelegate ValueChanged;

        public object Value
        {
            get { return this.GetObjectValue(); }
        }

        protected abstract object GetObjectValue();

        protected void OnValueChanged(object newValue)
        {
            var handler = this.ValueChanged;
            if (handler != null)
            {
                handler(newValue);
            }
        }
    }

    public class Property<T> : Property
    {
        private T value;

        public Property()
        {
        }

        public Property(T value)
        {
            this.value = value;
        }

        /// <summary>
        ///   Raises ValueChanged only when the new value differs from the old one.
        /// </summary>
        public new T Value
        {
            get { return this.value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                {
                    return;
                }
                this.value = value;
                this.OnValueChanged(value);
            }
        }

        protected override object GetObjectValue()
        {
            return this.value;
        }
    }
}
