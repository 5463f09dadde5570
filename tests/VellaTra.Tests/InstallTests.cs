using System.IO;
using VellaTra.Helpers;
using Xunit;

namespace VellaTra.Tests
{
    public class InstallTests : Sandbox
    {
        [Fact]
        public void IsInstalled_NeedsTenFilesUnderTheInstallFolder()
        {
            string install = NewFolder();
            VellaTraHelper.UpdateInstallDir(Path.Combine(install, "missing"));
            Assert.False(VellaTraHelper.IsInstalled());

            VellaTraHelper.UpdateInstallDir(install);
            for (int i = 0; i < 9; i++)
                WriteFile(Path.Combine(install, "ClassicUO", "Data", i + ".mul"), "data");
            Assert.False(VellaTraHelper.IsInstalled());

            WriteFile(Path.Combine(install, "ClassicUO", "ClassicUO.exe"), "client");
            Assert.True(VellaTraHelper.IsInstalled());
        }

        [Fact]
        public void GetEvrolinVersion_ReadsUondversion_OrGivesZeroes()
        {
            string install = NewFolder();
            VellaTraHelper.UpdateInstallDir(install);
            Assert.Equal("0.0.0.0", VellaTraHelper.GetEvrolinVersion());

            WriteFile(Path.Combine(install, "uondversion.txt"), "2.0.0.0");
            Assert.Equal("2.0.0.0", VellaTraHelper.GetEvrolinVersion());

            WriteFile(Path.Combine(install, "uondversion.txt"), "");
            Assert.Equal("0.0.0.0", VellaTraHelper.GetEvrolinVersion());
        }
    }
}
