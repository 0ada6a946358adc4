/*
 * Plain data holder for three login strings; it has no behavior.
 */
using System.Text.Json.Serialization;

namespace BelvoTor
{
    public class MetaBusinessChatLogin
    {
        public string token { get; set; }
        public string account_id { get; set; }
        public string app_id { get; set; }
    }
}
