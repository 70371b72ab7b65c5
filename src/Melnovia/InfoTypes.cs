/*
 * Kinds of message the info popup can show, plus HIDE_INFO.
 */
namespace Melnovia
{
    public enum InfoTypes
    {
        HIDE_INFO,
        CLOUD_SYNC_REQUIRED,
        CLOUD_SYNC_FAILED,
        VIDEO_FAILED
    }
}
