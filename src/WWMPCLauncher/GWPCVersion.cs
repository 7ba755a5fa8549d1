namespace WWMPCLauncher
{
    /// <summary>
    /// The game client's version JSON on the patch server.
    /// </summary>
    public class GWPCVersion
    {
        public string ClientVersion { get; set; }
        public string ClientChecksum { get; set; }
        public string ClientUrl { get; set; }
        public string ClientExeFileName { get; set; }
    }
}
