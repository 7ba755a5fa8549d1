/*
 * Reports how a download ended: succeeded, failed, or was cancelled.
 */
namespace WWMPCLauncher
{
    public enum DownloadResult
    {
        Success,
        Fail,
        Cancel
    }
}
