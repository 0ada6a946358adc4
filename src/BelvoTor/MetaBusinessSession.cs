/*
 * Holds a numeric user id and a cookie string; it has no behavior.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace BelvoTor
{
    public class MetaBusinessSession
    {
        public long UserId { get; set; }
        public string Cookie { get; set; }
    }
}
