namespace Melnovia
{
    /// <summary>
    /// The boot states in the order they run; MelnoviaMain compares them with &gt;.
    /// </summary>
    public enum GameLoadingState
    {
        CHECK_DEPENDENCIES,
        INIT_SCENE,
        WAIT_FOR_LOAD,
        SYNC_IDENTITY,
        SETUP_GAME,
        INIT_VIEW,
        PRIVACY,
        RUNNING
    }
}
