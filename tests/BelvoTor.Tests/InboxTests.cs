using Newtonsoft.Json.Linq;
using Xunit;
using static BelvoTor.Tests.Reach;

namespace BelvoTor.Tests
{
    public class InboxTests
    {
        private static Task<MetaBusinessInbox> GetMessage(params JToken[] rows)
        {
            // Wraps the rows as [1, [rows]], the shape of a "step".
            return CallAsync<MetaBusinessInbox>("GetMessage", new JArray(1, new JArray(rows)));
        }

        private static JArray Text(string text, string sender, string id = "mid.1")
        {
            // The indexes match the asserts below: text 0, recipient 3, message id 8, sender 10,
            // reply id 23.
            return Row("insertMessage", 24, (0, text), (3, Long("300")), (8, id), (10, Long(sender)), (23, "mid.0"));
        }

        [Fact]
        public async Task TextMessageTakesItsIdsAndReplyAndIsFromMeBySenderId()
        {
            // FromMe compares the sender with IgId ("200"), not Id ("100"). With no logged-in user
            // it is always false.
            Set("LoginedUser", new MetaBusinessContact { Id = "100", IgId = "200" });

            // Only the first insertMessage is used; "later" is ignored.
            var mine = await GetMessage(Text("hi", "200"), Text("later", "300", "mid.2"));
            var theirs = await GetMessage(Text("hi", "300"));
            Set("LoginedUser", null);
            var nobody = await GetMessage(Text("hi", "100"));

            Assert.Equal(InboxTypeEnum.Text, mine.Type);
            Assert.Equal(("hi", "200", "300", "mid.1", "mid.0"), (mine.Text, mine.IdFrom, mine.IdTo, mine.IdMessage, mine.ReplyId));
            Assert.True(mine.FromMe);
            Assert.False(theirs.FromMe);
            Assert.False(nobody.FromMe);
        }

        [Fact]
        public async Task BlobAttachmentIsTypedByItsFileName()
        {
            var inbox = await GetMessage(Row("insertBlobAttachment", 49, (0, "image-1.jpg"), (1, "not a size"), (3, "https://cdn/1.jpg"), (6, "image/jpeg")));

            Assert.Equal(InboxTypeEnum.Image, inbox.Type);
            Assert.Equal(("image-1.jpg", "image/jpeg"), (inbox.MediaName, inbox.MediaType));
            // An unparsable size becomes "0 KB"; the type comes from the file name.
            Assert.Equal(new JObject { ["OriginalName"] = "image-1.jpg", ["Filename"] = "https://cdn/1.jpg", ["FileSize"] = "0 KB" }, JObject.Parse(inbox.MediaUrl));
        }

        [Fact]
        public async Task XmaGivesProfilesAndPutsShareTitlesBeforeTheText()
        {
            var profile = await GetMessage(Row("insertXmaAttachment", 129, (102, "ann"), (103, "Ann A"), (104, "https://cdn/a.jpg")));
            var share = await GetMessage(Text("look", "300"), Row("insertXmaAttachment", 129, (8, "https://cdn/p.jpg"), (58, "Title"), (104, "https://cdn/h.jpg")));
            // A share title with no message text gives StickerNotFound, with the title as the
            // text.
            var titleOnly = await GetMessage(Row("insertXmaAttachment", 129, (58, "Title")));

            Assert.Equal((InboxTypeEnum.Profile, "ann", "Ann A", "https://cdn/a.jpg"), (profile.Type, profile.Username, profile.Displayname, profile.MediaUrl));
            Assert.Equal((InboxTypeEnum.Text, "Title\n\nlook", "https://cdn/p.jpg"), (share.Type, share.Text, share.ThumbUrl));
            Assert.Equal((InboxTypeEnum.StickerNotFound, "Title"), (titleOnly.Type, titleOnly.Text));
        }

        [Fact]
        public async Task StickerTakesItsPlayableUrlElseItsPreview()
        {
            var playable = await GetMessage(Row("insertStickerAttachment", 32, (0, "https://cdn/s.webp"), (3, "image/webp"), (4, "https://cdn/p.png")));
            // With no URL at 0, the preview at 4 and the MIME type at 7 are used.
            var preview = await GetMessage(Row("insertStickerAttachment", 32, (0, null), (4, "https://cdn/p.png"), (7, "image/png")));

            Assert.Equal((InboxTypeEnum.Sticker, "image/webp", "https://cdn/s.webp"), (playable.Type, playable.MediaType, (string)JObject.Parse(playable.MediaUrl)["Filename"]));
            Assert.Equal((InboxTypeEnum.Sticker, "image/png", "https://cdn/p.png"), (preview.Type, preview.MediaType, (string)JObject.Parse(preview.MediaUrl)["Filename"]));
            // The mapper gets the row without its first two entries, so index 8 maps to
            // AttachmentType.
            Assert.Equal(3, Helpers.FbMapper.MapFromList<Helpers.InsertStickerAttachment>(Row("insertStickerAttachment", 32, (0, "https://cdn/s.webp"), (8, 3)).Skip(2).ToList()).AttachmentType);
        }

        [Fact]
        public async Task CtaGivesPostsAndProfilesWithNoteLinksMadeFromTheUsername()
        {
            var post = await GetMessage(Row("insertAttachmentCta", 16, (7, "xma_web_url"), (9, "https://site/post"), (10, "app://post")));
            // The note link takes its profile URL from the username of the earlier XMA row.
            var note = await GetMessage(Row("insertXmaAttachment", 129, (102, "ann")), Row("insertAttachmentCta", 16, (7, "xma_open_native"), (9, "https://site/post"), (10, "instagram://direct-notes?note_pk=1")));

            Assert.Equal((InboxTypeEnum.Post, "https://site/post", null), (post.Type, post.PostUrl, post.ProfileUrl));
            Assert.Equal((InboxTypeEnum.Profile, null, "https://www.instagram.com/ann"), (note.Type, note.PostUrl, note.ProfileUrl));
        }

        [Fact]
        public async Task SnippetIsTheLastResortAndAnUnknownUpdateIsDropped()
        {
            // An unknown CTA type falls back to the thread snippet; without a snippet, nothing
            // comes back.
            var snippet = await GetMessage(Row("insertAttachmentCta", 16, (7, "other")), Row("updateThreadSnippet", 7, (1, "hey")));

            Assert.Equal((InboxTypeEnum.Text, "hey"), (snippet.Type, snippet.Text));
            Assert.Null(await GetMessage(Row("insertAttachmentCta", 16, (7, "other"))));
            Assert.Null(await GetMessage(Row("deleteMessage", 2, (0, "mid.1"))));
        }

        [Fact]
        public void ContactsTakeIdIgIdNameAndImageFromTheirRows()
        {
            // Only rows of width 21 count. Escaped slashes are unescaped, and a null name falls
            // back to index 8.
            var step = new JArray(1, new JArray(
                Row("verifyContactRowExists", 21, (0, Long("300")), (2, "https:\\/\\/cdn\\/a.jpg"), (3, "Ann"), (16, Long("2097664"))),
                Row("verifyContactRowExists", 21, (0, Long("301")), (3, null), (8, "bob"), (16, Long("0"))),
                Row("verifyContactRowExists", 20, (0, Long("302")), (3, "Short"))));

            var contacts = (List<MetaBusinessContact>)Call("FindContact", step);

            Assert.Equal(2, contacts.Count);
            Assert.Equal(("300", "300", "Ann", "https://cdn/a.jpg"), (contacts[0].Id, contacts[0].IgId, contacts[0].Displayname, contacts[0].Image));
            // A zero at index 16 leaves IgId null; a missing image becomes "".
            Assert.Equal(("301", null, "bob", ""), (contacts[1].Id, contacts[1].IgId, contacts[1].Displayname, contacts[1].Image));
        }
    }
}
