using System;
using System.IO;

namespace VellaTra.Models
{
    /// <summary>
    /// The contents of launchersettings.json. The folders default to places under the user's
    /// application-data folder, since the launcher reads them before the user picks one.
    /// </summary>
    public class VellaTraSettingsModel
    {
        public string EVROLINDataDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalsaLin");
        public string BackupDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZalsaLin Backups");
        public int LauncherAction { get; set; }
        public int Release { get; set; }
        public int BypassZip { get; set; }
        public int ForceDriver { get; set; }
        public bool AllHailIolo { get; set; }
        public bool OpenMultiple { get; set; }
        public bool OpenOnAuth { get; set; }
        public bool ContinuousMusic { get; set; }
        public bool DisableMusic { get; set; }
    }
}
