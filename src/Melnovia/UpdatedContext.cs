using Slash.Unity.DataBind.Core.Data;

namespace Melnovia
{
    /// <summary>
    /// A data context that its owner updates every frame with the elapsed game time.
    /// </summary>
    public abstract class UpdatedContext : Context
    {
        public virtual bool Initialized
        {
            get { return true; }
        }

        public abstract void Update(float elapsed);
    }
}
