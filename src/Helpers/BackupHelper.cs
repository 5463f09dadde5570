/*
 * Copies the launcher's client data, Desktop and Razor folders into a new backup folder, copies a
 * backup back over the install, and lists the existing backups. ProcessBackup and ProcessRestore
 * send every folder copy through CopyAll. CopyAll first recreates the source's folder tree under
 * the destination, then copies each file with overwrite. It logs and swallows any exception, so
 * one missing folder does not stop the copies after it. Every path comes from VellaTraHelper and
 * ClassicUOHelper, so the settings must be loaded before these methods run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VellaTra.Models;

namespace VellaTra.Helpers
{
    public static class BackupHelper
    {
        /// <summary>
        /// Each key is the file's path relative to the directory's parent, lower-cased. For
        /// example, with C:\A\Data, the file C:\A\Data\x\Y.mul gets the key data\x\y.mul.
        /// Dictionary.Add throws on a key that is already present.
        /// </summary>
        private static void AddFilesFromDirectoryToDictionary(Dictionary<string, string> filesDictionary, string pathToDirectory)
        {
            DirectoryInfo d = new DirectoryInfo(pathToDirectory);
            foreach (FileInfo file in d.GetFiles("*.*", SearchOption.AllDirectories))
            {
                filesDictionary.Add(file.FullName.Replace(d.Parent.FullName + "\\", "").ToLower(), file.FullName);
            }
        }

        /// <summary>
        /// fullBackup is set to false before it is read, so the copy block below runs on every call
        /// whatever the argument. Each backup gets its own folder, named from the first eight
        /// characters of a new GUID.
        /// </summary>
        public static void ProcessBackup(bool fullBackup)
        {
            // Directory.CreateDirectory also builds any missing parent folders of the backup root.
            if (!Directory.Exists(VellaTraHelper.GetBackupDir()))
                Directory.CreateDirectory(VellaTraHelper.GetBackupDir());

            fullBackup = false;

            if(!fullBackup)
            {
                // Make a backup of all files
                string dir = VellaTraHelper.GetBackupDir() + "\\" + Guid.NewGuid().ToString().Substring(0, 8);

                //Create the dir
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                //Copy Data
                string source = ClassicUOHelper.GetInstallDir() + "\\Data";
                string destination = dir + "\\ClassicUO" + "\\Data";
                // The client data lands under ClassicUO\Data in the backup. ProcessRestore copies
                // the backup's ClassicUO folder onto the ClassicUO install folder, so it returns
                // to the same place.
                CopyAll(source, destination);

                //Copy Desktop
                source = VellaTraHelper.GetInstallDir() + "\\Desktop";
                destination = dir + "\\Desktop";
                CopyAll(source, destination);

                //Copy Macros
                source = VellaTraHelper.GetInstallDir() + "\\Razor\\CUO\\Macros";
                destination = dir + "\\Razor\\CUO\\Macros";
                CopyAll(source, destination);

                //Copy Profiles
                source = VellaTraHelper.GetInstallDir() + "\\Razor\\CUO\\Profiles";
                destination = dir + "\\Razor\\CUO\\Profiles";
                CopyAll(source, destination);

                //Copy Scripts
                source = VellaTraHelper.GetInstallDir() + "\\Razor\\CUO\\Scripts";
                destination = dir + "\\Razor\\CUO\\Scripts";
                CopyAll(source, destination);

                // These two copies take the CUO Macros and Profiles folders a second time and
                // place them under Razor\OSI in the backup. ProcessRestore's Razor copy later
                // writes them into the install's Razor\OSI.
                source = VellaTraHelper.GetInstallDir() + "\\Razor\\CUO\\Macros";
                destination = dir + "\\Razor\\OSI" + "\\Macros";
                CopyAll(source, destination);

                source = VellaTraHelper.GetInstallDir() + "\\Razor\\CUO\\Profiles";
                destination = dir + "\\Razor\\OSI" + "\\Profiles";
                CopyAll(source, destination);
            }
        }

        /// <summary>
        /// Copies a backup's ClassicUO, Desktop and Razor folders back over the install folder's.
        /// A folder that the backup lacks is logged and passed over.
        /// </summary>
        public static void ProcessRestore(string folder)
        {
            // folder is a backup folder name, such as GetBackupList returns. Files of the same
            // name are overwritten, and install files that the backup lacks are left alone.
            string dir = VellaTraHelper.GetBackupDir() + "\\" + folder;

            CopyAll(dir + "\\ClassicUO", ClassicUOHelper.GetInstallDir());
            CopyAll(dir + "\\Desktop", VellaTraHelper.GetInstallDir() + "\\Desktop");
            CopyAll(dir + "\\Razor", VellaTraHelper.GetInstallDir() + "\\Razor");
        }

        public static IOrderedEnumerable<DirectoryInfo> GetBackupList()
        {
            //Make sure client is installed first
            if (!Directory.Exists(VellaTraHelper.GetBackupDir()))
            {
                // The backup root is only created when the install folder exists. If it is still
                // missing after this, GetDirectories below throws DirectoryNotFoundException.
                if(Directory.Exists(VellaTraHelper.GetInstallDir()))
                    Directory.CreateDirectory(VellaTraHelper.GetBackupDir());
            }

            DirectoryInfo dir = new DirectoryInfo(VellaTraHelper.GetBackupDir());
            // Newest first by the folder's last write time; the sort itself runs when the result
            // is enumerated.
            return dir.GetDirectories().OrderByDescending(d => d.LastWriteTimeUtc);
        }

        private static void CopyAll(string source, string destination)
        {
            // Both steps share one try, so a missing source folder is logged with both paths and
            // skipped, and the caller goes on with its next copy.
            try
            {
                //Create all of the directories first
                CreateAllDirectories(source, destination);
                CopyAllFiles(source, destination);

            } catch(Exception e)
            {
                LogHelper.LogError("Source: " + source + " - Destination: " + destination);
                LogHelper.LogError(e);
            }

        }

        /// <summary>
        /// Each destination path is built by replacing the source text wherever it occurs in the
        /// path, not only as a prefix.
        /// </summary>
        private static void CreateAllDirectories(string source, string destination)
        {
            //Now create all of the directories
            foreach (string dirPath in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(source, destination));
            // The destination itself too, for a source that holds files but no subfolders.
            Directory.CreateDirectory(destination);
        }

        /// <summary>
        /// File.Copy needs the target folder to exist already, which is why CopyAll creates the
        /// folders first; overwrite true replaces existing files.
        /// </summary>
        private static void CopyAllFiles(string source, string destination)
        {
            //Now copy all of the files
            foreach (string filePath in Directory.GetFiles(source, "*.*", SearchOption.AllDirectories))
                File.Copy(filePath, filePath.Replace(source, destination), true);
        }
    }

}
