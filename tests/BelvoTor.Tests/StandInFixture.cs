/*
 * Starts the StandIn web app on a free loopback port inside the test process, waits for it to
 * answer, then points the program's shared settings and private Program fields at it. The setup
 * order matters: ChatM's base URL and the bot name are set first, then a headless Chromium page
 * opens the inbox with Program's form-data script installed, and last a websocket to /rabbit is
 * stored as Program's chat manager client. The xunit collection shares one instance across its
 * tests, which run one at a time. Poll, Tasks and Put give tests access to the app's listings and
 * file store.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ChatManagerShared;
using Microsoft.Playwright;
using Newtonsoft.Json.Linq;
using Websocket.Client;
using Xunit;

namespace BelvoTor.Tests
{
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }

    /// <summary>
    /// The stand-in on a free port, and the program joined to it as Main joins it: the chat manager's
    /// base URL and link, and a Chromium page on its inbox with the program's page helper.
    /// </summary>
    public class StandInFixture : IAsyncLifetime
    {
        public string BaseUrl { get; private set; }
        public HttpClient Http { get; } = new HttpClient();
        private IPlaywright playwright;
        private IBrowser browser;

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped right away so the app
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            var standIn = Assembly.Load("StandIn").EntryPoint;
            _ = Task.Run(() => standIn.Invoke(null, new object[] { new[] { "--urls", BaseUrl.TrimEnd('/') } }));
            // The app starts in the background, so "published" is retried every 100 ms. The filter
            // stops catching at i == 100, so the 101st failure escapes and fails the fixture.
            for (var i = 0; ; i++)
            {
                try
                {
                    await Http.GetStringAsync(BaseUrl + "published");
                    break;
                }
                catch (HttpRequestException) when (i < 100)
                {
                    await Task.Delay(100);
                }
            }

            // BaseUrl keeps its trailing "/", because callers append "api/" and "file/" to it
            // directly.
            ChatM.Cfg.BaseUrl = BaseUrl;
            Account.BotName = "Bot";
            Reach.Set("MetaBusinessVersionId", "1");
            playwright = await Playwright.CreateAsync();
            browser = await playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions { ExecutablePath = "/usr/bin/chromium", Headless = true });
            var context = await browser.NewContextAsync();
            // The script is added to the context before the page exists, so it runs on every
            // document the page loads.
            await context.AddInitScriptAsync(Reach.Get<string>("CreateFormDataWithFileScript"));
            var page = await context.NewPageAsync();
            await page.GotoAsync(BaseUrl + "inbox");
            Reach.Set("BrowserPage", page);
            var chatManager = new WebsocketClient(new Uri(BaseUrl.Replace("http", "ws") + "rabbit")) { ReconnectTimeout = null };
            await chatManager.Start();
            Reach.Set("ChatManagerClient", chatManager);
        }

        public async Task DisposeAsync()
        {
            await browser.CloseAsync();
            playwright.Dispose();
        }

        /// <summary>
        /// Polls a listing of the stand-in until it holds count items that match, or 10 seconds pass.
        /// </summary>
        public async Task<List<JToken>> Poll(string listing, Func<JToken, IEnumerable<JToken>> select, int count)
        {
            for (var i = 0; ; i++)
            {
                var items = JArray.Parse(await Http.GetStringAsync(BaseUrl + listing)).SelectMany(select).ToList();
                // After 101 reads the items are returned even if fewer than count match, so
                // callers must check the count themselves.
                if (items.Count >= count || i == 100)
                {
                    return items;
                }
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// The task payloads published to the inbox for one thread, as text.
        /// </summary>
        public async Task<List<string>> Tasks(string to, int count)
        {
            // Each published item's "payload" is JSON text whose own "payload" is JSON text again.
            // Only tasks whose queue_name equals to are kept.
            var tasks = await Poll("published", x => JObject.Parse(JObject.Parse((string)x["payload"]).Value<string>("payload"))["tasks"].Where(t => (string)t["queue_name"] == to), count);
            return tasks.Select(x => (string)x["payload"]).ToList();
        }

        public async Task Put(string name, byte[] bytes)
        {
            (await Http.PutAsync(BaseUrl + "file/" + name, new ByteArrayContent(bytes))).EnsureSuccessStatusCode();
        }
    }
}
