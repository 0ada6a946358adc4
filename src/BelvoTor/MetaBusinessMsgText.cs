/*
 * Data shapes for outgoing chat messages: MetaBusinessMsgText and MetaBusinessMsgImage carry the
 * same envelope fields and differ only in the type of content, plain text or image sizes and URLs.
 * Both point to the shared send-option and policy classes, so a change to either shared class
 * affects text and image messages alike. Produk is a separate product record whose price and stock
 * are strings, not numbers.
 */
using System;

namespace BelvoTor
{
    public class MetaBusinessMsgText
    {
        public string request_id { get; set; }
        public Int64 to_id { get; set; }
        public string type { get; set; }
        public MetaBusinessMsgContentText content { get; set; }
        public Int64 shop_id { get; set; }
        public MetaBusinessMsgSendOption chat_send_option { get; set; }
        public string entry_point { get; set; }
        public string device_id { get; set; }
        public string source { get; set; }
        public MetaBusinessMsgPolicy re_policy { get; set; }
    }

    public class MetaBusinessMsgContentText
    {
        public string text { get; set; }
    }

    public class MetaBusinessMsgImage
    {
        public string request_id { get; set; }
        public Int64 to_id { get; set; }
        public string type { get; set; }
        public MetaBusinessMsgContentImage content { get; set; }
        public Int64 shop_id { get; set; }
        public MetaBusinessMsgSendOption chat_send_option { get; set; }
        public string entry_point { get; set; }
        public string device_id { get; set; }
        public string source { get; set; }
        public MetaBusinessMsgPolicy re_policy { get; set; }
    }

    public class Produk
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        public string Price { get; set; }
        public string Stock { get; set; }
        public string Notes { get; set; }
    }

    public class MetaBusinessMsgContentImage
    {
        /// <summary>
        /// Image and thumbnail sizes and file_server_id are 32-bit here, while the incoming
        /// MetaBusinessWsMsgContent declares its matching fields as Int64.
        /// </summary>
        public Int32 width { get; set; }
        public Int32 height { get; set; }
        public string url_hash { get; set; }
        public string url { get; set; }
        public string thumb_url { get; set; }
        public Int32 thumb_width { get; set; }
	    public Int32 thumb_height { get; set; }
	    public Int32 file_server_id { get; set; }
    }

    public class MetaBusinessMsgSendOption
    {
        public bool force_send_cancel_order_warning { get; set; }
        public bool comply_cancel_order_warning { get; set; }
    }

    public class MetaBusinessMsgPolicy
    {
        public string dfp_access_f { get; set; }
    }
}
