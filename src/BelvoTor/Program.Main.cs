using System.Net.WebSockets;
using System.Reactive.Linq;
using ChatManagerShared;
using Microsoft.Playwright;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Websocket.Client;

namespace BelvoTor
{
  public partial class Program
  {
    private static List<MetaBusinessContact> ListContact = new List<MetaBusinessContact>();
    private static int TaskId;
    private static int RequestId;
    /// <summary>
    /// A new epoch id at every read.
    /// </summary>
    private static long EpochId => GenerateEpochId();
    private static string MetaBusinessVersionId;
    private static MetaBusinessContact LoginedUser;
    private static IPage BrowserPage;
    private static WebsocketClient MqttClient;
    private static WebsocketClient ChatManagerClient;
    /// <summary>
    /// The start of a packet that the last MQTT frame cut off.
    /// </summary>
    private static byte[] Remaining;

    /// <summary>
    /// The page helper that the upload script of HandleSendMessage calls: a FormData holding one
    /// file made from base64 data, with that name and MIME type.
    /// </summary>
    private const string CreateFormDataWithFileScript = """
      window.createFormDataWithFile = (name, base64, mimeType) => {
        const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
        const formData = new FormData();
        formData.append('file', new File([bytes], name, { type: mimeType }));
        return formData;
      };
      """;

    /// <summary>
    /// Reads the settings, opens the inbox page and both sockets, then pings forever, so Main never
    /// returns.
    /// </summary>
    static async Task Main(string[] args)
    {
      Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();

      var settings = JObject.Parse(File.ReadAllText(GetDirectoryPath(AppContext.BaseDirectory, "BelvoTor") + "appsettings.json"));
      ChatM.Cfg.BaseUrl = GetValueJObject(settings, "BaseUrl");
      Account.BotName = GetValueJObject(settings, "BotName");
      MetaBusinessVersionId = GetValueJObject(settings, "VersionId");
      LoginedUser = JsonConvert.DeserializeObject<MetaBusinessContact>(GetValueJObject(settings, "LoginedUser"));
      var session = JsonConvert.DeserializeObject<MetaBusinessSession>(GetValueJObject(settings, "Session"));
      var inboxUrl = GetValueJObject(settings, "InboxUrl");

      var playwright = await Playwright.CreateAsync();
      var browser = await playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions { ExecutablePath = GetValueJObject(settings, "BrowserPath"), Headless = true });
      var context = await browser.NewContextAsync();
      // Split('=', 2) keeps any '=' inside a value, so "a=1; b=x=y" gives a = "1" and b = "x=y".
      // Every entry must hold an '='.
      await context.AddCookiesAsync(session.Cookie.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(x => x.Split('=', 2))
        .Select(x => new Cookie { Name = x[0], Value = x[1], Url = inboxUrl }));
      // Registered before the page is created, so the helper already exists on the first load and
      // after every reload.
      await context.AddInitScriptAsync(CreateFormDataWithFileScript);
      BrowserPage = await context.NewPageAsync();
      await BrowserPage.GotoAsync(inboxUrl);

      // A null ReconnectTimeout means silence on this socket never forces a reconnect.
      ChatManagerClient = new WebsocketClient(new Uri(GetValueJObject(settings, "ChatManagerUrl"))) { ReconnectTimeout = null };
      ChatManagerClient.MessageReceived.Where(x => x.MessageType == WebSocketMessageType.Text).Subscribe(x => ProcessMessage(JsonConvert.DeserializeObject<RabbitMsg>(x.Text)));
      await ChatManagerClient.Start();

      MqttClient = new WebsocketClient(new Uri(GetValueJObject(settings, "MqttUrl")), () =>
      {
        var client = new ClientWebSocket();
        // The factory runs on every connect, so reconnects send the session cookie as well.
        client.Options.SetRequestHeader("Cookie", session.Cookie);
        return client;
      }) { ReconnectTimeout = null };
      MqttClient.MessageReceived.Where(x => x.MessageType == WebSocketMessageType.Binary).Subscribe(async x => await HandleMqttFrame(x.Binary));
      await MqttClient.Start();

      var userName = JsonConvert.SerializeObject(new { u = session.UserId, chat_on = true, fg = true, ct = "websocket" });
      // CONNECT must go first; the subscribe and publish after it use identifiers 1 and 2.
      await SendBaseMessage(new BaseMessage { MessageType = MessageType.Connect, Topic = "mqttwsclient", Payload = new Payload(userName) });
      await SendBaseMessage(new BaseMessage { MessageType = MessageType.Subscribe, Topic = "/ls_foreground_state", MessageIdentifier = 1 });
      await SendBaseMessage(new BaseMessage { MessageType = MessageType.Publish, Topic = "/ls_app_settings", QoS = 1, MessageIdentifier = 2, Payload = new Payload(JsonConvert.SerializeObject(new { ls_fdid = "", ls_sv = MetaBusinessVersionId })) });
      var keepAlive = TimeSpan.FromSeconds(new ConnectOptions(userName).GetKeepAliveIntervalSeconds());
      while (true)
      {
        await SendBaseMessage(new BaseMessage { MessageType = MessageType.Ping }, keepAlive);
      }
    }

    /// <summary>
    /// Decodes one MQTT frame, with the bytes that the last one left before it. Each "/ls_resp"
    /// publish teaches its contacts and hands its message to the chat manager.
    /// </summary>
    private static async Task HandleMqttFrame(byte[] data)
    {
      try
      {
        // Joins a packet cut at the end of the last frame to the rest of it. LinkTests cuts one
        // frame at byte 10.
        var buffer = Remaining == null ? data : Remaining.Concat(data).ToArray();
        // Cleared before decoding, so if the decoder throws, the pending bytes are dropped and not
        // put in front of the next frame.
        Remaining = null;
        var result = MqttMessageDecoder.DecodeByteMessage(buffer);
        Remaining = result.Remaining;
        foreach (var message in result.Messages.Where(x => x.Topic == "/ls_resp"))
        {
          // The "payload" field is itself a JSON string, so it is parsed a second time to reach
          // "step".
          var step = (JArray)JObject.Parse(GetValueJObject(JObject.Parse(message.Payload.String()), "payload"))["step"];
          foreach (var contact in FindContact(step))
          {
            // Remove and then add keeps one entry per Id, and the latest row wins ("Dee" becomes
            // "Dee D.").
            ListContact.RemoveAll(x => x.Id == contact.Id);
            ListContact.Add(contact);
          }
          var inbox = await GetMessage(step);
          if (inbox != null)
          {
            // A null inbox means the step held nothing to forward.
            ChatManagerClient.Send(JsonConvert.SerializeObject(inbox));
          }
        }
      }
      catch (Exception e)
      {
        // Errors are logged and swallowed, so a bad frame such as a reserved packet type does not
        // stop later frames.
        Log.Error(e, "Error handling MQTT frame");
      }
    }

    /// <summary>
    /// Text goes out as text; any other type sends message as the media URL, with the caption as
    /// its text.
    /// </summary>
    private static async Task sendMessage(string from, string message, string to, string caption, string type, string fileName = null, string campaignId = null, int retry = 0, string name = "")
    {
      if (type == "text")
      {
        await HandleSendMessage(to, message);
      }
      else
      {
        // Non-text types pass an empty third argument, and the media URL goes fourth.
        await HandleSendMessage(to, caption, "", message);
      }
    }

    private static async Task<string> DownloadMediaAsBase64Async(string url)
    {
      using (HttpClient client = new HttpClient())
      {
        // GetByteArrayAsync throws HttpRequestException on a failing status; SendTests relies on
        // this.
        return BinaryToBase64(await client.GetByteArrayAsync(url));
      }
    }

    private static long GenerateUtcTimestamp()
    {
      // Milliseconds since the Unix epoch in UTC.
      return DateTime.UtcNow.ToJavaScriptMilliseconds();
    }
  }
}
