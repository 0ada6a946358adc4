// Stand-in for the chat manager's shared library, which can't be had here: the message shapes that
// BelvoTor reads and writes, with only the members it uses.
namespace ChatManagerShared
{
    /// <summary>
    /// One item from the chat manager: an agent reply, a campaign command or a bot reply.
    /// </summary>
    public class RabbitMsg
    {
        public string Source { get; set; }
        public string Cmd { get; set; }
        public string ToId { get; set; }
        public string ToName { get; set; }
        public string Contact { get; set; }
        public RabbitMsgDetail Detail { get; set; }
        public RabbitMsgData Data { get; set; }
    }

    public class RabbitMsgDetail
    {
        public string Id { get; set; }
        public string Body { get; set; }
        public int ProcessBy { get; set; }
        public string Note { get; set; }
        public string ExtraJson { get; set; }
    }

    /// <summary>
    /// Attachment holds a JSON array of UploadFile.
    /// </summary>
    public class RabbitMsgData
    {
        public string Id { get; set; }
        public string Attachment { get; set; }
        public string Body { get; set; }
        public string Name { get; set; }
    }

    public class IdNama
    {
        public IdNama(string id, string nama)
        {
            Id = id;
            Nama = nama;
        }

        public string Id { get; set; }
        public string Nama { get; set; }
    }

    public class ObsalinFile
    {
        public string Filename { get; set; }
        public string Caption { get; set; }
        public string Name { get; set; }
    }

    public class UploadFile
    {
        public string Filename { get; set; }
        public string OriginalName { get; set; }
    }

    /// <summary>
    /// A record of one sent message, kept in ChatM.ListPsnRbtWa.
    /// </summary>
    public class ListRabbit
    {
        public string IdTo { get; set; }
        public string IdFrom { get; set; }
        public string IdAgent { get; set; }
        public string IdPesan { get; set; }
        public string Pesan { get; set; }
        public bool dariCRM { get; set; }
        public string ExtraJson { get; set; }
    }
}
