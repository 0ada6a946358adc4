/*
 * Plain data holder for one inbox entry: a Type from InboxTypeEnum, a FromMe direction flag,
 * sender, recipient and message identifiers, reply and text, and optional post, profile and media
 * strings. Nothing here sets defaults, so any string left unset stays null.
 */
using System;
using System.Text.Json.Serialization;

namespace BelvoTor
{
    public class MetaBusinessInbox
    {
        public InboxTypeEnum Type { get; set; }
        public bool FromMe { get; set; }
        public string IdFrom { get; set; }
        public string IdTo { get; set; }
        public string IdMessage { get; set; }
        public string ReplyId { get; set; }
        public string Text { get; set; }
        public string Username { get; set; }
        public string Displayname { get; set; }
        public string PostUrl { get; set; }
        public string ThumbUrl { get; set; }
        public string Caption { get; set; }
        public string ProfileUrl { get; set; }

        public string MediaUrl { get; set; }
        public string MediaType { get; set; }
        public string MediaName { get; set; }

    }
}
