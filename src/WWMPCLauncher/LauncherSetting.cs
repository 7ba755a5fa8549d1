/*
 * Holds the version-file URLs for each environment, filled from JSON, and derives file locations
 * from the folder the running application was loaded from. The paths are recomputed on every read.
 * ClientExecutable must be set before ClientPath is read, because Path.Combine throws on null.
 */
using System;
using System.IO;

namespace WWMPCLauncher
{
    /// <summary>
    /// URLs from the embedded LauncherSetting.json; the paths are computed from the launcher's folder.
    /// </summary>
    public class LauncherSetting
    {
        public string VersionJsonUrlDev { get; set; }
        public string VersionJsonUrlQA { get; set; }
        public string VersionJsonUrlMirror { get; set; }
        public string VersionJsonUrlLive { get; set; }
        public string VersionJsonUrlReviewQA { get; set; }
        public string VersionJsonUrlLiveBackup { get; set; }

        public string LauncherVersionJsonUrlDev { get; set; }
        public string LauncherVersionJsonUrlQA { get; set; }
        public string LauncherVersionJsonUrlMirror { get; set; }
        public string LauncherVersionJsonUrlLive { get; set; }
        public string LauncherVersionJsonUrlReview { get; set; }
        public string LauncherVersionJsonUrlLiveBackup { get; set; }

        public string ClientExecutable { get; set; }

        public string InstallDir => AppDomain.CurrentDomain.BaseDirectory;

        public string ClientFolderPath => Path.Combine(InstallDir, "Client");

        /// <summary>
        /// With InstallDir C:\Game\ and ClientExecutable Client.exe, this gives
        /// C:\Game\Client\Client.exe.
        /// </summary>
        public string ClientPath => Path.Combine(ClientFolderPath, ClientExecutable);

        public string GameAssemblyPath => Path.Combine(ClientFolderPath, "GameAssembly.dll");
    }
}
