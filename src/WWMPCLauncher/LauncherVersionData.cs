namespace WWMPCLauncher
{
    /// <summary>
    /// The launcher's version file, LauncherVersion.json, both on the patch server and beside the launcher.
    /// </summary>
    public class LauncherVersionData
    {
        public string LauncherVersion { get; set; }
        public string MainTitleImageURL { get; set; }
        public bool AutoLaunch { get; set; }
    }
}
