/*
 * Data shapes for chat messages: MetaBusinessWsMessage is an outer frame with ack and id fields
 * whose message_content stays a plain string, while MetaBusinessWsMessageContent is the typed
 * message with sender, recipient, shop and conversation fields. Its content property points to
 * MetaBusinessWsMsgContent, a single class with fields for text, image, video, product and sticker
 * content. The bot-info and label-info classes each wrap a single field.
 */
using System;

namespace BelvoTor
{
    public class MetaBusinessWsMessage
    {
        public bool ack { get; set; }
        /// <summary>
        /// Kept as a string; nothing in this class parses it into MetaBusinessWsMessageContent.
        /// </summary>
        public string message_content { get; set; }
        public string message_id { get; set; }
        public string message_type { get; set; }
        public string request_id { get; set; }
    }

    public class MetaBusinessWsMessageContent
    {
        public string id { get; set; }
        public Int64 shop_id { get; set; }
        public string request_id { get; set; }
        public Int64 from_id { get; set; }
        public Int64 to_id { get; set; }
        public Int64 from_shop_id { get; set; }
        public Int64 to_shop_id { get; set; }
        public string from_user_name { get; set; }	
        public string to_user_name { get; set; }
        public Int64 seller_uid { get; set; }
        public string type { get; set; }
        public Int32 chat_type_int { get; set; }
        public MetaBusinessWsMsgContent content { get; set; }
        public string conversation_id { get; set; }
        public string source_type { get; set; }
        public Int64 created_timestamp { get; set; }
        public string country { get; set; }
        public string created_at { get; set; }
        public Int32 message_option { get; set; }
        public string crm_activity_id { get; set; }
        public Int64 stored_time { get; set; }
        public bool send_by_yourself { get; set; }
        public bool warning { get; set; }
        public string business_tag { get; set; }
        public Int32 entry_point { get; set; }
        public string faq_session_id { get; set; }
        /// <summary>
        /// The quoted message has the same type as its parent, so quotes can nest to any depth;
        /// null ends the chain, and code walking it has to stop there.
        /// </summary>
        public MetaBusinessWsMessageContent quoted_msg { get; set; }
        public Int32 biz_id { get; set; }
        public MetaBusinessWsMessageBotInfo chat_bot_info { get; set; }
        /// <summary>
        /// raw_content is a plain string beside the typed content property; the class does not keep
        /// the two in step.
        /// </summary>
        public string raw_content { get; set; }
        public MetaBusinessWsMessageLabelInfo label_info { get; set; }

    }

    public class MetaBusinessWsMsgContent
    {
        public string text { get; set; }
        public string url { get; set; }
        public string thumb_url { get; set; }
        public Int64 thumb_height { get; set; }
        public Int64 thumb_width { get; set; }
        public Int64 file_server_id { get; set; }
        public bool unknown_qr_code { get; set; }
        public string vid { get; set; }
        public string video_url { get; set; }
        public Int64 duration_seconds { get; set; }
        public Int64 product_id { get; set; }
        public Int64 shop_id { get; set; }
        public string product_name { get; set; }
        public string sticker_id { get; set; }
        public string sticker_name { get; set; }
        public string sticker_package_id { get; set; }
    }

    public class MetaBusinessWsMessageBotInfo
    {
        public bool triggerd_by_server { get; set; }
    }

    public class MetaBusinessWsMessageLabelInfo
    {
        public Int32 label_type { get; set; }
    }
}
