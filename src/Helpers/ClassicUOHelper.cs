/*
 * Builds the paths and command line for the ClassicUO client under the launcher's install folder
 * and starts the client. It also holds a reversible XOR text encoding keyed on the machine name.
 * GetClassicUOArgs puts fixed options plus the server's host and port into a LaunchArguments.
 * RunClassicUO checks that the executable exists and starts it with those arguments, using its
 * folder as the working directory. Any failure is logged, shown in a message box, and reported by
 * returning false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Policy;
using System.Windows;
using VellaTra.Models;

namespace VellaTra.Helpers
{
    public class ClassicUOHelper
    {
        public static string GetInstallDir()
        {
            return Path.Combine(VellaTraHelper.GetInstallDir(), "ClassicUO");
        }
        public static string GetRazorFile()
        {
            return Path.Combine(VellaTraHelper.GetInstallDir(), "Razor", "Razor.exe");
        }

        /// <summary>
        /// beta only switches the folder, ClassicUO-Beta instead of ClassicUO; both use the same
        /// file name.
        /// </summary>
        public static string GetExecutableFile(bool beta = false)
        {
            if(beta)
                return Path.Combine(VellaTraHelper.GetInstallDir(), "ClassicUO-Beta", "ClassicUO.exe");
            else 
                return Path.Combine(VellaTraHelper.GetInstallDir(), "ClassicUO", "ClassicUO.exe");
        }

        public static string GetClientDataFolder()
        {
            return Path.Combine(VellaTraHelper.GetInstallDir(), "ClassicUO", "Data", "Client");
        }

        /// <summary>
        /// Each option becomes -name "value", and forceDriver is passed as given. The plugins
        /// option is only added when Razor is not disabled, so otherwise the client starts without
        /// it.
        /// </summary>
        public static string GetClassicUOArgs(LoginServer server, string forceDriver)
        {
            LaunchArguments args = new LaunchArguments();
            args.Append("uopath", VellaTraHelper.GetInstallDir());
            args.Append("clientversion", "7.0.15.1");
            args.Append("ip", server.Host);
            args.Append("port", server.Port.ToString());
            if (!VellaTraHelper.DisableRazor)
                args.Append("plugins", GetRazorFile());
            args.Append("skipupdate", "True");
            args.Append("reconnect", "False");
            args.Append("reconnect_time", "30000");
            args.Append("login_music", "False");
            args.Append("login_music_volume", "0");
            args.Append("lastcharactername", "");
            args.Append("last_server_name", "");
            args.Append("saveaccount", "False");
            args.Append("shard_type", "0");
            args.Append("force_driver", forceDriver);
            args.Append("encryption", "0");
            args.Append("use_verdata", "False");
            args.Append("profiler", "False");
            args.Append("autologin", "False");

            return args.ToString();
        }

        public static bool RunClassicUO(LoginServer server, string forceDriver, string token, bool beta = false)
        {
            try
            {
                // A missing executable is thrown into the catch below, so it is logged twice and
                // the user sees the message box.
                if (!File.Exists(GetExecutableFile(beta))) {
                    LogHelper.LogError("Unable to find " + GetExecutableFile(beta));
                    throw new Exception("Unable to find " + GetExecutableFile(beta));
                }

                ProcessStartInfo pInfo = new ProcessStartInfo()
                {
                    WorkingDirectory = Path.GetDirectoryName(GetExecutableFile(beta)),
                    Arguments = GetClassicUOArgs(server, forceDriver),
                    CreateNoWindow = false,
                    FileName = GetExecutableFile(beta)
                };

                // WaitForInputIdle blocks the caller until the new process's message loop is idle;
                // true is returned only after that.
                var process = Process.Start(pInfo);
                process.WaitForInputIdle();
            } catch (Exception e) {
                LogHelper.LogError(e);
                MessageBox.Show("Unable to open ClassicUO. Please check the path and try again. Check the log for more information. (" + e.Message + ")", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        #region Encryption
        /// <summary>
        /// Output is "1+" followed by two uppercase hex digits per ASCII byte, each byte XORed with
        /// the next key character, cycling through the key. For example, key "AB" and source "ab"
        /// give 0x61^0x41=0x20 and 0x62^0x42=0x20, so the result is "1+2020".
        /// </summary>
        public static string Encrypt(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(source);
            int count = 0;
            string key = CalculateKey();
            if (key == string.Empty)
            {
                return string.Empty;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder(source.Length * 2 + 2);
            sb.Append("1+");

            for (int i = 0; i < buffer.Length; i++)
            {
                sb.AppendFormat("{0:X2}", (byte)(buffer[i] ^ (byte)key[count++]));

                if (count >= key.Length)
                {
                    count = 0;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Two input forms are accepted. With the "1+" prefix, Encrypt is undone by the same
        /// cycling XOR with the key. Without it, each hex byte is XORed with a counter that starts
        /// at half the string's length. A pair that is not valid hex, or a trailing single
        /// character, is caught and skipped. That leaves a zero byte in its slot and does not
        /// advance the key or counter.
        /// </summary>
        public static string Decrypt(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }

            byte[] buffer = null;

            if (source.Length > 2 && source[0] == '1' && source[1] == '+')
            {
                // One output byte per two hex digits after the prefix: "1+2020" gives a 2-byte
                // buffer.
                buffer = new byte[(source.Length - 2) >> 1];

                string key = CalculateKey();
                if (key == string.Empty)
                {
                    return string.Empty;
                }

                int count = 0;

                for (int i = 2; i < source.Length; i += 2)
                {
                    byte c;

                    try
                    {
                        c = Convert.ToByte(source.Substring(i, 2), 16);
                    }
                    catch
                    {
                        continue;
                    }

                    buffer[(i - 2) >> 1] = (byte)(c ^ (byte)key[count++]);

                    if (count >= key.Length)
                    {
                        count = 0;
                    }
                }
            }
            else
            {
                // The starting XOR value doubles as the buffer length. For example, "2022" gives
                // xor 2, so 0x20^2=0x22, and then 0x22^3=0x21.
                byte xor = (byte)(source.Length >> 1);
                buffer = new byte[xor];

                for (int i = 0; i < source.Length; i += 2)
                {
                    byte c;
                    try
                    {
                        c = Convert.ToByte(source.Substring(i, 2), 16);
                    }
                    catch
                    {
                        continue;
                    }

                    buffer[i >> 1] = (byte)(c ^ xor++);
                }
            }

            return System.Text.Encoding.ASCII.GetString(buffer);
        }

        /// <summary>
        /// The key is the machine name, so text encrypted on one machine decrypts to different
        /// bytes on another.
        /// </summary>
        private static string CalculateKey()
        {
            return Environment.MachineName;
        }
        #endregion
    }
}
