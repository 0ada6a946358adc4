using ChatManagerShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static BelvoTor.Tests.Reach;

namespace BelvoTor.Tests
{
    [Collection("StandIn")]
    public class SendTests
    {
        private readonly StandInFixture standIn;

        public SendTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        private static RabbitMsg Reply(string to, string body, string source = "Agent", object attachment = null, string cmd = null)
        {
            return new RabbitMsg
            {
                Source = source,
                Cmd = cmd,
                ToId = to,
                ToName = "n",
                Detail = new RabbitMsgDetail { Id = "d", Body = body, ProcessBy = 7, Note = "agent" },
                Data = new RabbitMsgData { Id = "m" + to, Body = body, Attachment = attachment == null ? null : JsonConvert.SerializeObject(attachment) }
            };
        }

        private async Task<List<JObject>> TextTasks(string to, int count)
        {
            // Double the count because a contact not in ListContact gets one task per sync group.
            // Only tasks with text are kept.
            return (await standIn.Tasks(to, count * 2)).Select(JObject.Parse).Where(x => x["text"] != null).ToList();
        }

        private async Task<List<JObject>> MediaTasks(string to, int count)
        {
            return (await standIn.Tasks(to, count)).Select(JObject.Parse).Where(x => (int)x["send_type"] == 3).ToList();
        }

        [Fact]
        public async Task AgentTextPicksTheSyncGroupByContact()
        {
            // Contact not in the list: both 127 and 205. IgId "0": 205 only. Any other IgId: 127
            // only.
            Get<List<MetaBusinessContact>>("ListContact").AddRange(new[] { new MetaBusinessContact { Id = "1002", IgId = "0" }, new MetaBusinessContact { Id = "1003", IgId = "1003" } });

            foreach (var to in new[] { "1001", "1002", "1003" })
            {
                Call("ProcessMessage", Reply(to, "say \"hi\""));
            }

            var unknown = await TextTasks("1001", 2);
            Assert.Equal(new[] { 127, 205 }, unknown.Select(x => (int)x["sync_group"]).Order());
            Assert.All(unknown, x => Assert.Equal("say \"hi\"", (string)x["text"]));
            Assert.Equal(205, (int)Assert.Single(await TextTasks("1002", 1))["sync_group"]);
            Assert.Equal(127, (int)Assert.Single(await TextTasks("1003", 1))["sync_group"]);
            // The record's IdFrom is the ProcessBy value, 7.
            Assert.Contains(ChatM.ListPsnRbtWa, x => x.IdTo == "1003" && x.Pesan == "say \"hi\"" && x.IdFrom == "7");
        }

        [Fact]
        public async Task LocationBodyIsSentAsAMapLink()
        {
            // Two numbers joined by the marker become a map link, and the agent id keeps the
            // marker.
            Call("ProcessMessage", Reply("1004", "1.5[-{=||=}-]2.5"));

            Assert.Equal("https://maps.google.com/maps?q=1.5,2.5&z=21", (string)(await TextTasks("1004", 2))[0]["text"]);
            Assert.Contains(ChatM.ListPsnRbtWa, x => x.IdTo == "1004" && x.Pesan == "https://maps.google.com/maps?q=1.5,2.5&z=21" && x.IdAgent == "agent[-{=||=}-]");
        }

        [Fact]
        public async Task AttachmentsAreUploadedThroughThePageAndPublishedWithTheirIds()
        {
            await standIn.Put("pic.png", new byte[] { 0x89, 0x50, 0x4e, 0x47 });
            await standIn.Put("clip.mp4", new byte[] { 0, 0, 0, 0x18 });
            Get<List<MetaBusinessContact>>("ListContact").Add(new MetaBusinessContact { Id = "1010", IgId = "1010" });
            var pic = new UploadFile { Filename = "pic.png", OriginalName = "pic.png" };

            Call("ProcessMessage", Reply("1005", "", attachment: new[] { pic, new UploadFile { Filename = "clip.mp4", OriginalName = "clip.mp4" } }));
            Call("ProcessMessage", Reply("1010", "", attachment: new[] { pic }));

            // Two files give two attachment ids, and each goes to both groups because 1005 is not
            // in the list.
            var byId = (await MediaTasks("1005", 4)).GroupBy(x => (long)x["attachment_fbids"][0]).ToList();
            Assert.Equal(2, byId.Count);
            Assert.All(byId, x => Assert.Equal(new[] { 127, 205 }, x.Select(t => (int)t["sync_group"]).Order()));
            Assert.Equal(127, (int)Assert.Single(await MediaTasks("1010", 1))["sync_group"]);
            Assert.Contains(ChatM.ListPsnRbtWa, x => x.IdTo == "1005" && x.Pesan == "file");
            // A missing file surfaces as HttpRequestException from HandleSendMessage.
            await Assert.ThrowsAsync<HttpRequestException>(() => (Task)Call("HandleSendMessage", "1011", "", "", standIn.BaseUrl + "file/missing.png"));
        }

        [Fact]
        public async Task BotRepliesAreShapedByTheirType()
        {
            await standIn.Put("doc.pdf", new byte[] { 0x25, 0x50, 0x44, 0x46 });
            var choice = new { type = "choice", payload = new { text = "Pick", options = new[] { new { label = "A", value = "a" }, new { label = "B", value = "b" } } } };
            var carousel = new { type = "carousel", payload = new { items = new[] { new { title = "T1", subtitle = "S1", imageUrl = "u1" }, new { title = "T2", subtitle = "S2", imageUrl = "u2" } } } };
            var file = new { type = "file", payload = new { fileUrl = standIn.BaseUrl + "file/doc.pdf", title = "report.final.pdf" } };

            Call("ProcessMessage", Reply("1006", JsonConvert.SerializeObject(choice), "BotpressCloud"));
            Call("ProcessMessage", Reply("1007", JsonConvert.SerializeObject(carousel), "BotpressCloud"));
            Call("ProcessMessage", Reply("1008", JsonConvert.SerializeObject(file), "BotpressCloud"));

            // A choice is prefixed with "Bot: " and gives each option its label and a "ketik" line
            // with its value.
            Assert.Equal("Bot: Pick\n- A\n    ketik \"a\"\n- B\n    ketik \"b\"", (string)(await TextTasks("1006", 1))[0]["text"]);
            Assert.Equal("Bot: \n- T1\nS1\nu1\n\n- T2\nS2\nu2\n", (string)(await TextTasks("1007", 1))[0]["text"]);
            // The file reply gives two media tasks, one per group for an unknown contact.
            Assert.Equal(2, (await MediaTasks("1008", 2)).Count);
        }

        [Fact]
        public async Task CampaignItemIsQueuedWithItsRecordsAndStopRemovesIt()
        {
            // Reads Outbox's private static Queue through reflection.
            var queue = (System.Collections.IDictionary)typeof(Outbox).GetField("Queue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

            Call("ProcessMessage", Reply("1009", "promo", "Campaign", new[] { new UploadFile { Filename = "a.png" } }));
            // A campaign item is keyed by its data id, "m" + ToId.
            dynamic queued = queue["m1009"];
            var records = ChatM.ListPsnRbtWa.Where(x => x.IdPesan == "m1009").Select(x => x.Pesan).ToList();
            Call("ProcessMessage", Reply("1009", "promo", "Campaign", cmd: "Stop"));

            Assert.Equal("1009", ((List<IdNama>)queued.Item1)[0].Id);
            Assert.Equal(new[] { "promo" }, (List<string>)queued.Item2);
            // Attachment names are prefixed with the chat manager base URL, and the name is the
            // marker.
            Assert.Equal((standIn.BaseUrl + "file/a.png", "[-|<=WhatsApp=>|-]"), (((List<ObsalinFile>)queued.Item3)[0].Filename, ((List<ObsalinFile>)queued.Item3)[0].Name));
            Assert.Equal(new[] { "promo", "[-|<=WhatsApp=>|-]" }, records);
            // The Stop command removes the queued item.
            Assert.False(queue.Contains("m1009"));
        }
    }
}
