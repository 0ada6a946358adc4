// Stand-in for the chat manager's shared library, which can't be had here: its settings, the
// record of sent messages and the bot webhook shape, with only the members BelvoTor uses.
namespace ChatManagerShared
{
    public class ChatM
    {
        public static Config Cfg { get; set; } = new Config();
        public static List<ListRabbit> ListPsnRbtWa { get; set; } = new List<ListRabbit>();

        public class Config
        {
            /// <summary>
            /// The chat manager's address, ending with "/".
            /// </summary>
            public string BaseUrl { get; set; }
        }

        public class BotCloudWebhook
        {
            public string type { get; set; }
            public BotCloudPayload payload { get; set; }
        }

        public class BotCloudPayload
        {
            public string text { get; set; }
            public string imageUrl { get; set; }
            public string audioUrl { get; set; }
            public string videoUrl { get; set; }
            public string fileUrl { get; set; }
            public string title { get; set; }
            public string address { get; set; }
            public string latitude { get; set; }
            public string longitude { get; set; }
            public List<BotCloudItem> items { get; set; }
            public List<BotCloudOption> options { get; set; }
        }

        public class BotCloudItem
        {
            public string title { get; set; }
            public string subtitle { get; set; }
            public string imageUrl { get; set; }
        }

        public class BotCloudOption
        {
            public string label { get; set; }
            public string value { get; set; }
        }
    }

    public static class Account
    {
        public static string BotName { get; set; }
    }
}
