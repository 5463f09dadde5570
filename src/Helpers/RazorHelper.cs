/*
 * Gives Razor's local-machine registry path, using the Wow6432Node view on 64-bit Windows, and the
 * Razor\OSI folder under the launcher's install folder.
 */
using System;
using System.IO;

namespace VellaTra.Helpers
{
    public class RazorHelper
    {
        public static string RazorLocalMachineRegistryPath
        {
            get
            {
                return Environment.Is64BitOperatingSystem ? "SOFTWARE\\Wow6432Node\\Razor" : "SOFTWARE\\Razor";
            }
        }

        public static string GetInstallDir()
        {
            return Path.Combine(VellaTraHelper.GetInstallDir(), "Razor", "OSI");
        }
    }
}
