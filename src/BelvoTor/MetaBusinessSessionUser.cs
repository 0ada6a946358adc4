/*
 * Plain data holder for a session user's profile: a 64-bit id and shop_Id, string identity, locale
 * and status fields, and an is_seller flag. Nothing here validates or links these values.
 */
using System;

namespace BelvoTor
{
    public class MetaBusinessSessionUser
    {
        public Int64 id { get; set; }
        public string uid { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string avatar { get; set; }
        public string avatar_Hash { get; set; }
        public string locale { get; set; }
        public Int64 shop_Id { get; set; }
        public string country { get; set; }
        public string status { get; set; }
        public bool is_seller { get; set; }
    }
}
