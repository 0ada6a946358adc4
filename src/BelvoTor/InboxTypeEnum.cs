/*
 * Lists message content kinds, each with an explicit integer value; NotSetYet is 0, so an
 * unassigned field of this type reads as NotSetYet.
 */
namespace BelvoTor {
    public enum InboxTypeEnum
    {
        NotSetYet = 0,
        Text = 1,
        Audio = 2,
        Image = 3,
        Video = 4,
        File = 5,
        Sap = 6,
        Sticker = 7,
        /// <summary>
        /// The value 8 is skipped, so Location is 9 rather than Sticker plus one.
        /// </summary>
        Location = 9,
        Order = 10,
        Catalog = 11,
        Contact = 12,
        Contact_Multi = 13,
        Interactive_Order = 14,
        Polling = 15,
        UnSupport = 16,
        LimitStorage = 17,
        LimitChannel = 18,
        InteractiveList = 19,
        InteractiveListReply = 20,
        InteractiveBtn = 21,
        InteractiveBtnReply = 22,
        EditedMessage = 23,
        Post = 24,
        Profile = 25,
        StickerNotFound = 26
    }
}
