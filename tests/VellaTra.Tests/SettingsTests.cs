/*
 * Checks the settings round trip in three ordered phases on one config file: a missing file is
 * recreated with defaults, values set through the update methods survive a reload, and a file that
 * fails to parse falls back to defaults.
 */
using System.IO;
using VellaTra.Helpers;
using Xunit;

namespace VellaTra.Tests
{
    public class SettingsTests : Sandbox
    {
        [Fact]
        public void InitConfig_WritesDefaults_ReadsUpdatesBack_AndFallsBackOnMalformedFile()
        {
            // Deleting first makes InitConfig take the create-defaults path.
            File.Delete(VellaTraHelper.ConfigFile());
            VellaTraHelper.InitConfig();
            Assert.True(File.Exists(VellaTraHelper.ConfigFile()));
            Assert.StartsWith(Home, VellaTraHelper.GetInstallDir());
            Assert.Equal(0, VellaTraHelper.GetLauncherAction());

            VellaTraHelper.UpdateLauncherAction(2);
            VellaTraHelper.UpdateRelease(1);
            VellaTraHelper.UpdateOpenMultiple(true);
            VellaTraHelper.UpdateBackupPath("backups");
            // Reloading from disk shows the updates were persisted, not only held in memory.
            VellaTraHelper.LoadConfig();
            Assert.Equal(2, VellaTraHelper.GetLauncherAction());
            Assert.True(VellaTraHelper.UseBeta());
            Assert.True(VellaTraHelper.OpenMultipleClients());
            Assert.Equal("backups", VellaTraHelper.GetBackupDir());

            File.WriteAllText(VellaTraHelper.ConfigFile(), "{ not json");
            VellaTraHelper.InitConfig();
            Assert.Equal(0, VellaTraHelper.GetLauncherAction());
            Assert.False(VellaTraHelper.UseBeta());
            // The file itself was rewritten with defaults, not just the in-memory values.
            Assert.Contains("\"LauncherAction\":0", File.ReadAllText(VellaTraHelper.ConfigFile()));
        }
    }
}
