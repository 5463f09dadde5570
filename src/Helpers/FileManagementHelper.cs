/*
 * Small file utilities: an MD5 checksum as lowercase hex, a recursive file list, creating a file's
 * parent folder, and a readable byte size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Policy;

namespace VellaTra.Helpers
{
    public static class FileManagementHelper
    {
        /// <summary>
        /// A missing file yields an empty string rather than an exception; otherwise the result is
        /// 32 lowercase hex digits with the dashes removed.
        /// </summary>
        public static string GetMd5CheckSum(String fullPath)
        {
            String md5CheckSum = String.Empty;
            using (var md5 = MD5.Create())
            {
                if (File.Exists(fullPath))
                {
                    using (var stream = File.OpenRead(fullPath))
                    {
                        md5CheckSum = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                    }
                }
            }

            return md5CheckSum;
        }

        public static List<string> GetAllFiles(string directory)
        {
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories).ToList();
        }

        /// <summary>
        /// path is a file path, and only its parent folder is created. A bare file name has an
        /// empty folder part and is left alone.
        /// </summary>
        public static void CheckDirectory(string path)
        {
            string directoryPath = Path.GetDirectoryName(path);

            // Create redirect directory structure if needed
            if (!String.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Picks the largest unit the length reaches and rounds to two decimals. For example, 1536
        /// gives "1.5 KB", 500 gives "500 B", and 1048575 rounds to "1024 KB". The number is
        /// formatted with the current culture's decimal separator.
        /// </summary>
        public static string GetSizeString(long length)
        {
            long KB = 1024, MB = KB * 1024, GB = MB * 1024, TB = GB * 1024;
            double size = length;
            string suffix = "B";

            if (length >= TB)
            {
                size = Math.Round((double)length / TB, 2);
                suffix = "TB";
            }
            else if (length >= GB)
            {
                size = Math.Round((double)length / GB, 2);
                suffix = "GB";
            }
            else if (length >= MB)
            {
                size = Math.Round((double)length / MB, 2);
                suffix = "MB";
            }
            else if (length >= KB)
            {
                size = Math.Round((double)length / KB, 2);
                suffix = "KB";
            }

            return string.Format("{0} {1}", size, suffix);
        }
    }
}
