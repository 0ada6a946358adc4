using Newtonsoft.Json.Linq;
using Xunit;
using static BelvoTor.Tests.Reach;

namespace BelvoTor.Tests
{
    [Collection("StandIn")]
    public class LinkTests
    {
        private readonly StandInFixture standIn;

        public LinkTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        private static byte[] LsResp(params JToken[] rows)
        {
            // The inner payload is serialized to a string, matching the double parse in
            // HandleMqttFrame.
            var payload = new JObject { ["request_id"] = null, ["payload"] = new JObject { ["name"] = null, ["step"] = new JArray(1, new JArray(rows)) }.ToString() };
            return new MqttMessage(new BaseMessage { MessageType = MessageType.Publish, Topic = "/ls_resp", Payload = new Payload(payload.ToString()) }).Encode();
        }

        private static JArray Contact(string id, string name)
        {
            return Row("verifyContactRowExists", 21, (0, Long(id)), (3, name));
        }

        [Fact]
        public async Task CustomerTextInSplitFramesReachesTheChatManagerAndTeachesItsContact()
        {
            Set("LoginedUser", new MetaBusinessContact { Id = "100", IgId = "200" });
            var frame = LsResp(Contact("2001", "Dee"), Row("insertMessage", 24, (0, "hi"), (3, Long("2001")), (8, "mid.f1"), (10, Long("2001")), (23, "mid.f0")));

            // The first 10 bytes end inside the packet; only the second call completes it.
            await (Task)Call("HandleMqttFrame", frame[..10]);
            await (Task)Call("HandleMqttFrame", frame[10..]);
            var inbox = Assert.Single(await standIn.Poll("inboxes", x => new[] { x }.Where(i => (string)i["IdMessage"] == "mid.f1"), 1));
            // This throws inside the handler and is logged, and the following frame still decodes.
            await (Task)Call("HandleMqttFrame", new byte[] { 0xf0, 0 });
            await (Task)Call("HandleMqttFrame", LsResp(Contact("2001", "Dee D.")));

            Assert.Equal(("hi", "2001", "mid.f0", false, (int)InboxTypeEnum.Text), ((string)inbox["Text"], (string)inbox["IdFrom"], (string)inbox["ReplyId"], (bool)inbox["FromMe"], (int)inbox["Type"]));
            Assert.Equal("Dee D.", Assert.Single(Get<List<MetaBusinessContact>>("ListContact"), x => x.Id == "2001").Displayname);
        }

        [Fact]
        public async Task AttachmentIsDownloadedAndStoredOnTheChatManager()
        {
            var bytes = new byte[] { 0xff, 0xd8, 0xff, 1, 2, 3 };
            await standIn.Put("cdn.jpg", bytes);

            // The file is downloaded and stored again on the chat manager under the message id.
            var inbox = await CallAsync<MetaBusinessInbox>("GetMessage", new JArray(Row("insertAttachment", 38, (5, standIn.BaseUrl + "file/cdn.jpg"), (8, "image/jpeg"), (37, "mid.a1"))));

            Assert.Equal((InboxTypeEnum.Image, "image/jpeg"), (inbox.Type, inbox.MediaType));
            Assert.StartsWith(standIn.BaseUrl + "file/mid.a1.", inbox.MediaUrl);
            Assert.Equal(bytes, await standIn.Http.GetByteArrayAsync(inbox.MediaUrl));
        }
    }
}
