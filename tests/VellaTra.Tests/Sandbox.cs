using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VellaTra.Helpers;
using Xunit;

// The helpers keep their state in statics (settings, logger), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VellaTra.Tests
{
    /// <summary>
    /// Points the user's application-data folder (XDG_CONFIG_HOME under Mono) at a temporary one,
    /// so the settings and logs of the tests never touch the user's own.
    /// </summary>
    public abstract class Sandbox
    {
        protected static readonly string Home = NewFolder();

        static Sandbox()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
            LogHelper.InitLogging();
        }

        protected static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "VellaTra.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        protected static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// Serves each path's bytes from 127.0.0.1, and 404 for any other; returns the base address.
        /// </summary>
        protected static string Serve(Dictionary<string, byte[]> files)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            string address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    if (files.TryGetValue(context.Request.Url.AbsolutePath, out var body))
                    {
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            return address;
        }
    }
}
