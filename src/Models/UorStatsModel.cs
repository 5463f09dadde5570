/*
 * Fetches a plain-text status reply from a fixed URL, blocking the caller on .Result, and parses
 * it into UorStats. Each double space becomes '%' and the text is split there. From each of the
 * first seven pieces, the text between the first and second colon is taken, in the order Server,
 * Items, Mobiles, Guilds, Online, Accounts, Uptime. A non-success status throws before UorStats is
 * replaced, so it keeps its previous value.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Serilog;
using System;
using System.Net.Http;

namespace VellaTra.Models
{
    public class UorStatsModel
    {
        public static UorStats UorStats;

        public static void GetUorStats()
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", "VellaTra");
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                var response = httpClient.GetAsync("http://uorenaissance.com/online.php?data=All").Result;
                response.EnsureSuccessStatusCode();

                // For example, "Online: 120  Accounts: 9" splits into "Online: 120" and "Accounts:
                // 9", which yield " 120" and " 9" with their leading space. Fewer than seven
                // pieces, or a piece with no colon, throws IndexOutOfRangeException.
                string[] stats = response.Content.ReadAsStringAsync().Result.Replace("  ", "%").Split('%');

                UorStats stat = new UorStats();
                stat.Server = stats[0].Split(':')[1] ?? "";
                stat.Items = stats[1].Split(':')[1];
                stat.Mobiles = stats[2].Split(':')[1];
                stat.Guilds = stats[3].Split(':')[1];
                stat.Online = stats[4].Split(':')[1];
                stat.Accounts = stats[5].Split(':')[1];
                // A value that itself contains colons, such as a time like 1:02:03, keeps only its
                // part before the second colon.
                stat.Uptime = stats[6].Split(':')[1];

                UorStats = stat;
            }
        }
    }

    public class UorStats
    {
        public string Server { get; set; }
        public string Items { get; set; }
        public string Mobiles { get; set; }
        public string Guilds { get; set; }
        public string Online { get; set; }
        public string Accounts { get; set; }
        public string Uptime { get; set; }

        
    }
}
