/*
 * Copies the model's boot state into a bindable property on every Update call, so the loading
 * screen follows the model.
 */
using Slash.Unity.DataBind.Core.Data;

namespace Melnovia
{
    /// <summary>
    /// The loading screen: shows the boot state of its model.
    /// </summary>
    public class LoadingContext : UpdatedContext
    {
        private readonly Property<GameLoadingState> loadingStateProperty = new Property<GameLoadingState>();

        private LoadingModel model;

        public LoadingContext(LoadingModel model)
        {
            this.model = model;
        }

        public GameLoadingState LoadingState
        {
            get { return this.loadingStateProperty.Value; }
            set { this.loadingStateProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            // The state is polled, not pushed: the screen sees a new state only after the next
            // Update call.
            this.LoadingState = this.model.LoadingState;
        }
    }
}
