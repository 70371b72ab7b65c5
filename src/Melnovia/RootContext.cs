namespace Melnovia
{
    /// <summary>
    /// The game's top context; MelnoviaMain tells it when the app is suspended or resumed.
    /// </summary>
    public abstract class RootContext : UpdatedContext
    {
        public virtual void OnSuspend(bool suspended)
        {
        }
    }
}
