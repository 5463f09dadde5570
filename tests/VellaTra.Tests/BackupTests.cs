using System.IO;
using System.Linq;
using VellaTra.Helpers;
using Xunit;

namespace VellaTra.Tests
{
    public class BackupTests : Sandbox
    {
        [Fact]
        public void ProcessBackup_CopiesTheInstall_AndProcessRestorePutsChangedAndDeletedFilesBack()
        {
            string install = NewFolder();
            VellaTraHelper.UpdateInstallDir(install);
            VellaTraHelper.UpdateBackupPath(Path.Combine(NewFolder(), "backups"));
            WriteFile(Path.Combine(install, "ClassicUO", "Data", "Profiles", "settings.json"), "profile");
            WriteFile(Path.Combine(install, "Desktop", "account", "layout.xml"), "desktop");
            WriteFile(Path.Combine(install, "Razor", "CUO", "Macros", "mine.macro"), "macro");
            WriteFile(Path.Combine(install, "Razor", "CUO", "Profiles", "default.xml"), "razor profile");
            // No Scripts folder: that copy is logged and passed over, and the rest goes on.

            BackupHelper.ProcessBackup(false);

            var backup = BackupHelper.GetBackupList().First();
            string saved = backup.FullName;
            Assert.Equal("profile", File.ReadAllText(Path.Combine(saved, "ClassicUO", "Data", "Profiles", "settings.json")));
            Assert.Equal("desktop", File.ReadAllText(Path.Combine(saved, "Desktop", "account", "layout.xml")));
            Assert.Equal("macro", File.ReadAllText(Path.Combine(saved, "Razor", "CUO", "Macros", "mine.macro")));
            Assert.Equal("macro", File.ReadAllText(Path.Combine(saved, "Razor", "OSI", "Macros", "mine.macro")));
            Assert.False(Directory.Exists(Path.Combine(saved, "Razor", "CUO", "Scripts")));

            File.WriteAllText(Path.Combine(install, "ClassicUO", "Data", "Profiles", "settings.json"), "changed");
            File.Delete(Path.Combine(install, "Razor", "CUO", "Macros", "mine.macro"));
            Directory.Delete(Path.Combine(install, "Desktop"), true);

            BackupHelper.ProcessRestore(backup.Name);

            Assert.Equal("profile", File.ReadAllText(Path.Combine(install, "ClassicUO", "Data", "Profiles", "settings.json")));
            Assert.Equal("macro", File.ReadAllText(Path.Combine(install, "Razor", "CUO", "Macros", "mine.macro")));
            Assert.Equal("desktop", File.ReadAllText(Path.Combine(install, "Desktop", "account", "layout.xml")));
        }
    }
}
