/*
 * Data shape for a send-text result: it repeats request_id, to_id, type and the text content and
 * adds the assigned id and the conversation and creation fields. source_content and vid are typed
 * object, so any value shape can be stored in them.
 */
namespace BelvoTor
{
    public class MetaBusinessRsSendText
    {
        public string id { get; set; }
        public string request_id { get; set; }
        public long to_id { get; set; }
        public string type { get; set; }
        public MetaBusinessRsSendTextContent content { get; set; }
        public string conversation_id { get; set; }
        public long created_timestamp { get; set; }
        public string created_at { get; set; }	
        public object source_content { get; set; }
        public string source_type { get; set; }	
        public int message_option { get; set; }
	    public int to_id_status { get; set; }

    }

    public class MetaBusinessRsSendTextContent
    {
        public string text { get; set; }
        public object vid { get; set; }
    }
}
