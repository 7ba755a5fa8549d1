/*
 * Names launcher failures: settings, downloads, version file, folder cleanup, archive, game
 * launch.
 */
namespace WWMPCLauncher
{
    public enum LauncherErrorCode
    {
        LauncherSettingNotFound,
        LauncherDownloadFail,
        VersionFileCorrupted,
        VersionDownloadFail,
        CleanUpFolderFail,
        ZipFileCorrupted,
        LaunchGameFail,
    }
}
