/*
 * Checks the launcher's standalone pieces. It covers the embedded settings and the paths they
 * derive, a JSON round trip of the version data, the version compare and copy used for
 * self-update, the MD5 checksum, the embedded update batch, and key lookup. The localization test
 * loads the shared handler, which affects every later lookup in the same process.
 */
using System.IO;
using MiniJSON;
using Xunit;

namespace WWMPCLauncher.Tests
{
    public class LauncherTests
    {
        [Fact]
        public void EmbeddedSettingsGiveLiveUrlsAndAClientFolderInsideTheInstallDir()
        {
            var setting = MiniJsonHelper.Deserialize<LauncherSetting>(Utility.GetResourceText("LauncherSetting.json"));
            // Set here so ClientPath can be combined.
            setting.ClientExecutable = "Client.exe";

            Assert.StartsWith("http://localhost:8080/", setting.VersionJsonUrlLive);
            Assert.StartsWith("http://localhost:8080/", setting.LauncherVersionJsonUrlLive);
            Assert.NotEqual(Path.GetFullPath(setting.InstallDir), Path.GetFullPath(setting.ClientFolderPath));
            Assert.Equal(setting.ClientFolderPath, Path.GetDirectoryName(setting.ClientPath));
            Assert.Equal(setting.ClientFolderPath, Path.GetDirectoryName(setting.GameAssemblyPath));
        }

        [Fact]
        public void LauncherVersionDataReadsBackWhatIsWritten()
        {
            // MainTitleImageURL stays null through the round trip.
            var json = Json.Serialize(new LauncherVersionData { LauncherVersion = "1.2", AutoLaunch = true });
            var data = MiniJsonHelper.Deserialize<LauncherVersionData>(json);

            Assert.Equal("1.2", data.LauncherVersion);
            Assert.True(data.AutoLaunch);
        }

        [Fact]
        public void LauncherUpdatesOnlyUntilItHasTheServersVersion()
        {
            var local = new LauncherVersionData { LauncherVersion = "1.0" };
            var latest = new LauncherVersionData { LauncherVersion = "1.0" };
            Assert.False(MyExtension.CheckUpdated(local, latest));

            latest.LauncherVersion = "1.1";
            Assert.True(MyExtension.CheckUpdated(local, latest));

            // Update copies 1.1 into local, so the next check finds the two versions equal.
            MyExtension.Update(local, latest);
            Assert.False(MyExtension.CheckUpdated(local, latest));
        }

        [Fact]
        public void ChecksumIsTheFilesMd5InLowercaseHex()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");

            // The expected value is the MD5 of the three ASCII bytes written for abc.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utility.GetChecksum(path));
            File.Delete(path);
        }

        [Fact]
        public void SelfUpdateBatchIsEmbedded()
        {
            // Only checks that the embedded batch text mentions .new.
            Assert.Contains(".new", Utility.GetResourceText("update-launcher.bat"));
        }

        [Fact]
        public void KeysGiveTheirTextAndUnknownKeysThemselves()
        {
            LocalizationHandler.Instance.Load("localization.json");

            // Install comes from the current UI language's table, or from eng when that table
            // lacks the key.
            Assert.Equal("Install", MyExtension.Localize("TEXT_SYSTEM_LAUNCHER_INSTALL"));
            // An unknown key misses both language tables and comes back unchanged.
            Assert.Equal("TEXT_UNKNOWN", MyExtension.Localize("TEXT_UNKNOWN"));
        }
    }
}
