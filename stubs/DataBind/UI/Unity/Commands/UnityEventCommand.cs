// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.UI.Unity.Commands.UnityEventCommand.
namespace Slash.Unity.DataBind.UI.Unity.Commands
{
    using Slash.Unity.DataBind.Core.Presentation;
    using Slash.Unity.DataBind.Core.Utils;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    ///   Calls the method at Path on the context of the nearest ContextHolder whenever the event of
    ///   the target fires.
    /// </summary>
    public abstract class UnityEventCommand<TBehaviour> : MonoBehaviour
        where TBehaviour : Component
    {
        public string Path;

        public TBehaviour Target;

        protected virtual void Awake()
        {
            if (this.Target == null)
            {
                this.Target = this.GetComponent<TBehaviour>();
            }
        }

        protected virtual void OnEnable()
        {
            this.GetEvent(this.Target).AddListener(this.OnEvent);
        }

        protected virtual void OnDisable()
        {
            this.GetEvent(this.Target).RemoveListener(this.OnEvent);
        }

        protected abstract UnityEvent GetEvent(TBehaviour target);

        private void OnEvent()
        {
            var holder = this.GetComponentInParent<ContextHolder>();
            ReflectionUtils.InvokeMethod(holder.Context, this.Path);
        }
    }
}
