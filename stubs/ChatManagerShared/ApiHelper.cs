// Stand-in for the chat manager's shared library, which can't be had here: its API client, with
// only the upload call BelvoTor uses.
using System.Text;
using Newtonsoft.Json;

namespace ChatManagerShared
{
    public class ApiHelper
    {
        /// <summary>
        /// POSTs the file as JSON to the chat manager's api/ + path and returns the URL it answers.
        /// </summary>
        public async Task<string> Base64ToMyObsalinFileAsync(string path, string mimeType, string base64, string fileName, bool flag)
        {
            using (HttpClient client = new HttpClient())
            {
                var body = JsonConvert.SerializeObject(new { mimeType, base64, fileName, flag });
                var response = await client.PostAsync(ChatM.Cfg.BaseUrl + "api/" + path, new StringContent(body, Encoding.UTF8, "application/json"));
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
