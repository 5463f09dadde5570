/*
 * Lazily walks a folder tree depth-first. It yields a folder's files first, then each subfolder
 * immediately followed by that subfolder's own contents; nothing is read until the result is
 * enumerated.
 */
using System.Collections.Generic;
using System.IO;

namespace VellaTra.Helpers
{
    public static class FileExtensions
    {
        public static IEnumerable<FileSystemInfo> AllFilesAndFolders(this DirectoryInfo dir)
        {
            foreach (FileInfo found in dir.GetFiles())
                yield return found;

            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                yield return subDir;

                foreach (var subDirFile in subDir.AllFilesAndFolders())
                    yield return subDirFile;
            }
        }
    }
}
