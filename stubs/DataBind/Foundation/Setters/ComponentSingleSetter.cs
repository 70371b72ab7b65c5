// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Foundation.Setters.ComponentSingleSetter.
namespace Slash.Unity.DataBind.Foundation.Setters
{
    /// <summary>
    ///   A single setter that works on a component, by default the one on its own game object.
    /// </summary>
    public abstract class ComponentSingleSetter<TComponent, TData> : SingleSetter<TData>
    {
        public TComponent Target;

        protected override void Awake()
        {
            if (this.Target == null)
            {
                this.Target = this.GetComponent<TComponent>();
            }
            base.Awake();
        }
    }
}
