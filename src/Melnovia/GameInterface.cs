namespace Melnovia
{
    /// <summary>
    /// The game model MelnoviaMain&lt;T&gt; drives: built from the save, then updated every frame.
    /// </summary>
    public interface GameInterface<T>
    {
        bool Initialized { get; }

        void InitFromSave(T save, string oldVersion);

        void UpdateInit();

        void Update(float elapsed);
    }
}
