// Stand-in for the servers that can't be had here: the business inbox web page with its chat
// server (MQTT on the /chat WebSocket), and the chat manager (the /rabbit WebSocket and its file
// API). It prints every thing it receives. Listens on 127.0.0.1:5080 unless --urls says otherwise.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();

var published = new ConcurrentQueue<JToken>();
var inboxes = new ConcurrentQueue<JToken>();
var files = new ConcurrentDictionary<string, byte[]>();
var chatSockets = new ConcurrentDictionary<WebSocket, bool>();
var rabbitSockets = new ConcurrentDictionary<WebSocket, bool>();
var uploadId = 0;

// The inbox page: its chat client publishes through window.MqTt.$32, and AsyncRequest posts
// raw data (such as an upload's FormData) and hands the JSON answer to its handler.
const string InboxPage = """
<!DOCTYPE html>
<html>
<head><title>Inbox (stand-in)</title></head>
<body>
<script>
window.MqTt = {
  $32(topic, payload, qos, callback) {
    fetch('/publish', { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify({ topic, payload }) });
  }
};
class AsyncRequest {
  setAllowCrossOrigin() { return this; }
  setAllowCrossPageTransition() { return this; }
  setURI(uri) { this.uri = uri; return this; }
  setRawData(data) { this.data = data; return this; }
  setStatusElement() { return this; }
  setHandler(handler) { this.handler = handler; return this; }
  setErrorHandler(handler) { this.errorHandler = handler; return this; }
  setUploadProgressHandler() { return this; }
  setInitialHandler() { return this; }
  send() {
    fetch(this.uri, { method: 'POST', body: this.data })
      .then(response => response.json())
      .then(answer => this.handler(answer), error => this.errorHandler(error));
  }
}
window.require = name => name === 'AsyncRequest' ? AsyncRequest : undefined;
</script>
</body>
</html>
""";

app.MapGet("/inbox", () => Results.Content(InboxPage, "text/html"));

app.MapPost("/publish", async (HttpRequest request) =>
{
    var body = JToken.Parse(Encoding.UTF8.GetString(await ReadBody(request)));
    Print("publish", body.ToString(Formatting.None));
    published.Enqueue(body);
});

app.MapGet("/published", () => Results.Content(JsonConvert.SerializeObject(published), "application/json"));

app.MapPost("/ajax/mercury/upload.php", async (HttpRequest request) =>
{
    var file = (await request.ReadFormAsync()).Files[0];
    using var stream = new MemoryStream();
    await file.CopyToAsync(stream);
    files[file.FileName] = stream.ToArray();
    var id = Interlocked.Increment(ref uploadId);
    Print("upload", $"{file.FileName} ({file.ContentType}, {file.Length} bytes) as {id}");
    var key = file.ContentType.StartsWith("video/") ? "video_id" : "image_id";
    var answer = new JObject { ["error"] = 0, ["payload"] = new JObject { ["metadata"] = new JObject { ["0"] = new JObject { [key] = id } } } };
    return Results.Content(answer.ToString(Formatting.None), "application/json");
});

// MQTT: CONNECT gets CONNACK, SUBSCRIBE gets SUBACK, PINGREQ gets PINGRESP and a QoS 1 PUBLISH
// gets PUBACK. Each WebSocket message is taken to hold whole packets.
app.MapGet("/chat", async (HttpContext context) =>
{
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    Print("chat", "connected with cookie " + context.Request.Headers.Cookie);
    chatSockets[socket] = true;
    try
    {
        byte[] data;
        while ((data = await Receive(socket)) != null)
        {
            var offset = 0;
            while (offset < data.Length)
            {
                var type = data[offset] >> 4;
                var qos = (data[offset] >> 1) & 3;
                var length = 0;
                var position = offset + 1;
                for (var shift = 0; ; shift += 7)
                {
                    length |= (data[position] & 0x7f) << shift;
                    if ((data[position++] & 0x80) == 0)
                        break;
                }
                var body = data.AsSpan(position, length);
                offset = position + length;
                switch (type)
                {
                    case 1:
                        // Protocol name, level, flags and keep-alive come before the client id and user name.
                        var at = 2 + ReadUInt16(body, 0) + 4;
                        var clientId = ReadString(body, at);
                        Print("chat", $"CONNECT {clientId} {ReadString(body, at + 2 + Encoding.UTF8.GetByteCount(clientId))}");
                        // The CONNACK carries return code 0, so every client is accepted whatever
                        // its client id, user name or cookie, where an MQTT broker may refuse a
                        // connection.
                        Send(socket, new byte[] { 0x20, 2, 0, 0 }, WebSocketMessageType.Binary);
                        break;
                    case 8:
                        Print("chat", $"SUBSCRIBE {ReadString(body, 2)}");
                        // The SUBACK echoes the packet id and grants QoS 0 for a single topic,
                        // where an MQTT broker answers each requested topic with the QoS it
                        // grants; here the subscription is only printed and routes nothing.
                        Send(socket, new byte[] { 0x90, 3, body[0], body[1], 0 }, WebSocketMessageType.Binary);
                        break;
                    case 12:
                        Print("chat", "PINGREQ");
                        Send(socket, new byte[] { 0xd0, 0 }, WebSocketMessageType.Binary);
                        break;
                    case 3:
                        var topic = ReadString(body, 0);
                        var payloadAt = 2 + Encoding.UTF8.GetByteCount(topic) + (qos > 0 ? 2 : 0);
                        // A received PUBLISH is only printed and is not delivered to other
                        // subscribers as an MQTT broker would do; PUBLISH packets reach the /chat
                        // sockets only through POST /ls_resp.
                        Print("chat", $"PUBLISH {topic} {Encoding.UTF8.GetString(body[payloadAt..])}");
                        if (qos > 0)
                            Send(socket, new byte[] { 0x40, 2, body[payloadAt - 2], body[payloadAt - 1] }, WebSocketMessageType.Binary);
                        break;
                    default:
                        Print("chat", $"packet type {type}");
                        break;
                }
            }
        }
    }
    finally
    {
        chatSockets.TryRemove(socket, out _);
    }
});

// The body (an LS payload) goes to every /chat socket as a QoS 0 PUBLISH on "/ls_resp".
app.MapPost("/ls_resp", async (HttpRequest request) =>
{
    var body = Encoding.UTF8.GetString(await ReadBody(request));
    Print("ls_resp", body);
    var topic = Encoding.UTF8.GetBytes("/ls_resp");
    var payload = Encoding.UTF8.GetBytes(new JObject { ["request_id"] = null, ["payload"] = body }.ToString(Formatting.None));
    var packet = new List<byte> { 0x30 };
    for (var length = 2 + topic.Length + payload.Length; ; length >>= 7)
    {
        packet.Add((byte)(length >= 0x80 ? (length & 0x7f) | 0x80 : length));
        if (length < 0x80)
            break;
    }
    packet.Add((byte)(topic.Length >> 8));
    packet.Add((byte)topic.Length);
    packet.AddRange(topic);
    packet.AddRange(payload);
    foreach (var socket in chatSockets.Keys)
        Send(socket, packet.ToArray(), WebSocketMessageType.Binary);
    return Results.Text($"sent to {chatSockets.Count} chat socket(s)\n");
});

app.MapGet("/rabbit", async (HttpContext context) =>
{
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    Print("rabbit", "connected");
    rabbitSockets[socket] = true;
    try
    {
        byte[] data;
        while ((data = await Receive(socket)) != null)
        {
            var text = Encoding.UTF8.GetString(data);
            Print("rabbit", text);
            inboxes.Enqueue(JToken.Parse(text));
        }
    }
    finally
    {
        rabbitSockets.TryRemove(socket, out _);
    }
});

app.MapGet("/inboxes", () => Results.Content(JsonConvert.SerializeObject(inboxes), "application/json"));

// The body (a RabbitMsg) goes to every /rabbit socket as a text frame.
app.MapPost("/rabbit", async (HttpRequest request) =>
{
    var body = await ReadBody(request);
    Print("rabbit POST", Encoding.UTF8.GetString(body));
    foreach (var socket in rabbitSockets.Keys)
        Send(socket, body, WebSocketMessageType.Text);
    return Results.Text($"sent to {rabbitSockets.Count} rabbit socket(s)\n");
});

app.MapPost("/api/Inbox/UploadFile/ConvertBase64ToFile", async (HttpRequest request) =>
{
    var body = JObject.Parse(Encoding.UTF8.GetString(await ReadBody(request)));
    var fileName = (string)body["fileName"];
    files[fileName] = Convert.FromBase64String((string)body["base64"]);
    Print("ConvertBase64ToFile", $"{fileName} ({body["mimeType"]}, {files[fileName].Length} bytes)");
    return Results.Text($"{request.Scheme}://{request.Host}/file/{fileName}");
});

app.MapGet("/file/{name}", (string name) =>
{
    if (!files.TryGetValue(name, out var bytes))
        return Results.NotFound();
    return Results.Bytes(bytes, new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream");
});

app.MapPut("/file/{name}", async (string name, HttpRequest request) =>
{
    files[name] = await ReadBody(request);
    Print("file", $"stored {name} ({files[name].Length} bytes)");
});

app.Run(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");

static void Print(string what, string text)
{
    Console.WriteLine($"[{what}] {text}");
}

static async Task<byte[]> ReadBody(HttpRequest request)
{
    using var stream = new MemoryStream();
    await request.Body.CopyToAsync(stream);
    return stream.ToArray();
}

// One whole WebSocket message, or null once the socket closes.
static async Task<byte[]> Receive(WebSocket socket)
{
    var buffer = new byte[8192];
    using var message = new MemoryStream();
    WebSocketReceiveResult result;
    do
    {
        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
        if (result.MessageType == WebSocketMessageType.Close)
            return null;
        message.Write(buffer, 0, result.Count);
    }
    while (!result.EndOfMessage);
    return message.ToArray();
}

static void Send(WebSocket socket, byte[] data, WebSocketMessageType type)
{
    lock (socket)
    {
        socket.SendAsync(data, type, true, CancellationToken.None).GetAwaiter().GetResult();
    }
}

static int ReadUInt16(ReadOnlySpan<byte> data, int at)
{
    return (data[at] << 8) | data[at + 1];
}

static string ReadString(ReadOnlySpan<byte> data, int at)
{
    return Encoding.UTF8.GetString(data.Slice(at + 2, ReadUInt16(data, at)));
}
