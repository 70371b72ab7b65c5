namespace Melnovia
{
    /// <summary>
    /// Marks the component that registers users and holds their credentials.
    /// </summary>
    public interface IAuthProvider
    {
    }
}
