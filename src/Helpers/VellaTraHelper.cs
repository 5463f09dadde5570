/*
 * Keeps the launcher's settings in one static VellaTraSettingsModel, saved as JSON in
 * launchersettings.json under the roaming AppData VellaTra folder. InitConfig should run first: it
 * writes defaults when the file is missing or empty, then loads it. Each Update method changes one
 * field and saves the whole model at once, while the getters read the copy in memory. DisableRazor
 * and UseCustomGumps live only in the process and are not part of the saved model.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using VellaTra.Models;

namespace VellaTra.Helpers
{
    public static class VellaTraHelper
    {
        public static bool DisableRazor { get; set; } = false;
        public static bool UseCustomGumps { get; set; } = false;

        /// <summary>
        /// Holds the model's defaults until LoadConfig replaces it with the file's contents.
        /// </summary>
        private static VellaTraSettingsModel _appConfig = new VellaTraSettingsModel();

        #region EVROLIN Install Directory
        public static string GetInstallDir()
        {
            return _appConfig.EVROLINDataDir;
        }

        public static void UpdateInstallDir(string path)
        {
            _appConfig.EVROLINDataDir = path;
            SaveConfig();
        }
        #endregion

        

        #region Backup Directory
        public static string GetMusicDir()
        {
            return Path.Combine(GetInstallDir(), "Music", "Digital");
        }

        public static string GetBackupDir()
        {
            return _appConfig.BackupDir;
        }

        public static void UpdateBackupPath(string path)
        {
            _appConfig.BackupDir = path;
            SaveConfig();
        }
        #endregion

        #region Config Settings
        public static void InitConfig()
        {
            //Configure us first
            if (!File.Exists(ConfigFile()) || new FileInfo(ConfigFile()).Length == 0)
            {
                _appConfig = new VellaTraSettingsModel();
                SaveConfig();
            }

            LoadConfig();
        }

        /// <summary>
        /// Creates the folder if it is missing, on each call.
        /// </summary>
        public static string GetConfigDir()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VellaTra");
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return folder;
        }

        public static string ConfigFile()
        {
            return Path.Combine(GetConfigDir(), "launchersettings.json");
        }

        public static void SaveConfig()
        {
            File.WriteAllText(ConfigFile(), JsonConvert.SerializeObject(_appConfig), System.Text.Encoding.UTF8);
        }

        public static void LoadConfig()
        {
            try
            {
                 // If parsing throws or yields null, the catch below falls back to defaults and
                 // rewrites the file, so a damaged file is replaced.
                 _appConfig = JsonConvert.DeserializeObject<VellaTraSettingsModel>(File.ReadAllText(ConfigFile()));

                if (_appConfig == null)
                    throw new Exception("After reading json file, appConfig still null");
            }
            catch(Exception e)
            {
                // This goes to Serilog's static Log rather than LogHelper's file logger.
                Serilog.Log.Error("Error loading config, creating default", e);
                _appConfig = new VellaTraSettingsModel();
                SaveConfig();
            }
        }
        #endregion

        #region EVROLIN Launcher Settings
        /// <summary>
        /// GetAllFiles is recursive, so the check counts files at every depth; for example, a
        /// folder holding 9 files in total counts as not installed.
        /// </summary>
        public static bool IsInstalled()
        {
            if (!Directory.Exists(GetInstallDir()))
                return false;

            if (FileManagementHelper.GetAllFiles(GetInstallDir()).Count < 10)
                return false;

            return true;
        }

        public static void UpdateLauncherAction(int action)
        {
            _appConfig.LauncherAction = action;
            SaveConfig();
        }

        public static int GetLauncherAction()
        {
            return _appConfig.LauncherAction;
        }

        public static void UpdateRelease(int release)
        {
            _appConfig.Release = release;
            SaveConfig();
        }

        public static void AllHailIolo()
        {
            _appConfig.AllHailIolo = true;
            SaveConfig();
        }

        public static bool DoWeHailIolo()
        {
            return _appConfig.AllHailIolo;
        }

        /// <summary>
        /// Release 1 means the beta client; any other value means the regular one.
        /// </summary>
        public static bool UseBeta()
        {
            return _appConfig.Release == 1;
        }

        public static void UpdateOpenMultiple(bool openMulti)
        {
            _appConfig.OpenMultiple = openMulti;
            SaveConfig();
        }

        public static void UpdateOpenOnAuth(bool openOnAuth)
        {
            _appConfig.OpenOnAuth = openOnAuth;
            SaveConfig();
        }

        public static bool OpenMultipleClients()
        {
            return _appConfig.OpenMultiple;            
        }
        public static bool OpenOnAuth()
        {
            return _appConfig.OpenOnAuth;
        }

        /// <summary>
        /// BypassZip is stored as a number, and only 1 counts as true.
        /// </summary>
        public static bool BypassZip()
        {
            return _appConfig.BypassZip == 1;
        }

        public static string GetForceDriver()
        {
            return _appConfig.ForceDriver.ToString();
        }

        public static string GetEvrolinVersion()
        {
            try
            {
                string versionFile = Path.Combine(GetInstallDir(), "uondversion.txt");
                if(File.Exists(versionFile))
                {
                    string version = File.ReadAllText(versionFile);
                    return string.IsNullOrEmpty(version) ? "0.0.0.0" : version;
                }
            }
            catch(Exception e)
            {
                LogHelper.LogError(e.Message);
            }
            return "0.0.0.0";
        }

        public static string GetLauncherVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static void UpdateContinuousMusic(bool continuous)
        {
            _appConfig.ContinuousMusic = continuous;
            SaveConfig();
        }

        public static bool IsMusicContinuous()
        {
            return _appConfig.ContinuousMusic;
        }

        public static void UpdateDisableMusic(bool music)
        {
            _appConfig.DisableMusic = music;
            SaveConfig();
        }

        public static bool IsMusicDisabled()
        {
            return _appConfig.DisableMusic;
        }

        #endregion
    }
}
