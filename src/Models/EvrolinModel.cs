using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;

namespace VellaTra.Models
{
    public class EvrolinModel
    {
        public static EvrolinPayload EvrolinPayload { get; set; }

        /// <summary>
        /// Blocks the calling thread until the JSON arrives. A non-success status throws before the
        /// assignment, so EvrolinPayload keeps its previous value.
        /// </summary>
        public static void UpdateModel(string url)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "VellaTra");
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                var response = httpClient.GetAsync(url).Result;
                response.EnsureSuccessStatusCode();

                EvrolinPayload = JsonConvert.DeserializeObject<EvrolinPayload>(response.Content.ReadAsStringAsync().Result);
            }
        }
    }

    /// <summary>
    /// The shape of payload.json: news, launcher config and the client's files.
    /// </summary>
    public class EvrolinPayload
    {
        public List<EvrolinNews> News { get; set; }
        public EvrolinConfig Config { get; set; }
        public List<EvrolinFile> Files { get; set; }
    }

    public class EvrolinNews
    {
        public string ImageUrl { get; set; }
        public string Url { get; set; }
    }

    public class EvrolinConfig
    {
        public List<LoginServer> LoginServers { get; set; }
        public string LauncherVersion { get; set; }
        public string ClientVersion { get; set; }
        public string DiscordInviteLink { get; set; }
        public string LoginUrl { get; set; }
        public int ClientSource { get; set; }
        public List<EvrolinOperation> Operations { get; set; }
    }

    /// <summary>
    /// Type is "delete" or "rename"; a rename moves File to Value.
    /// </summary>
    public class EvrolinOperation
    {
        public string File { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Hash is the MD5 in hex and Size is in bytes.
    /// </summary>
    public class EvrolinFile
    {
        public string Name { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }

        /// <summary>
        /// The path relative to the install folder.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class LoginServer
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }

    /// <summary>
    /// Indexes the update and resource URL lists of the view model.
    /// </summary>
    public enum ClientSource
    {
        DO = 0,
        DO_CDN = 1,
        HTTP = 2
    }
}
