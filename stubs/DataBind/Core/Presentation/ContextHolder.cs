// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Core.Presentation.ContextHolder.
namespace Slash.Unity.DataBind.Core.Presentation
{
    using Slash.Unity.DataBind.Core.Data;
    using UnityEngine;

    /// <summary>
    ///   Holds the data context that the bindings on this game object and its children read from.
    /// </summary>
    public class ContextHolder : MonoBehaviour
    {
        private object context;

        public event ValueChangedDelegate ContextChanged;

        public object Context
        {
            get { return this.context; }
            set
            {
                if (this.context == value)
                {
                    return;
                }
                this.context = value;
                if (this.ContextChanged != null)
                {
                    this.ContextChanged(value);
                }
            }
        }
    }
}
