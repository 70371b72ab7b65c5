/*
 * Read-only source of the current boot state for LoadingContext.
 */
namespace Melnovia
{
    public interface LoadingModel
    {
        GameLoadingState LoadingState { get; }
    }
}
