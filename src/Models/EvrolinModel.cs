using Newtonsoft.Json;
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
}
