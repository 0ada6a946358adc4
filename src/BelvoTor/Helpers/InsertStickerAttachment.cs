/*
 * Holds the fields of a sticker attachment as a settable data object. Most properties carry an
 * integer index through the FbProto attribute, and the last three properties carry none. There are
 * no methods, so callers fill and read the properties directly.
 */
using BelvoTor.Helpers;

namespace BelvoTor.Helpers
{
    public class InsertStickerAttachment
    {
        /// <summary>
        /// The FbProto indices do not follow declaration order (ThreadKey is 14 while PlayableUrl
        /// is 0). The numbers 15, 16, 24, 28 and 29 are unused here, so each index appears at most
        /// once in this class.
        /// </summary>
        [FbProto(14)]
        public string ThreadKey { get; set; }
        [FbProto(18)]
        public string MessageId { get; set; }
        [FbProto(19)]
        public string AttachmentFbid { get; set; }
        /// <summary>
        /// Index 0 belongs to this property, not to the first one declared.
        /// </summary>
        [FbProto(0)]
        public string PlayableUrl { get; set; }
        [FbProto(1)]
        public string PlayableUrlFallback { get; set; }
        [FbProto(2)]
        public long PlayableUrlExpirationTimestampMs { get; set; }
        [FbProto(3)]
        public string PlayableUrlMimeType { get; set; }
        [FbProto(8)]
        public long AttachmentType { get; set; }
        [FbProto(4)]
        public string PreviewUrl { get; set; }
        [FbProto(5)]
        public string PreviewUrlFallback { get; set; }
        [FbProto(6)]
        public long PreviewUrlExpirationTimestampMs { get; set; }
        [FbProto(7)]
        public string PreviewUrlMimeType { get; set; }
        [FbProto(9)]
        public int PreviewWidth { get; set; }
        [FbProto(10)]
        public int PreviewHeight { get; set; }
        [FbProto(11)]
        public string ImageUrlMimeType { get; set; }
        [FbProto(12)]
        public int AttachmentIndex { get; set; }
        [FbProto(13)]
        public string AccessibilitySummaryText { get; set; }
        [FbProto(17)]
        public long TimestampMs { get; set; }
        [FbProto(20)]
        public string ImageUrl { get; set; }
        [FbProto(21)]
        public string ImageUrlFallback { get; set; }
        [FbProto(22)]
        public long ImageUrlExpirationTimestampMs { get; set; }
        [FbProto(23)]
        public long FaviconUrlExpirationTimestampMs { get; set; }
        [FbProto(25)]
        public int AvatarViewSize { get; set; }
        [FbProto(26)]
        public int AvatarCount { get; set; }
        [FbProto(27)]
        public string TargetId { get; set; }
        [FbProto(30)]
        public string MustacheText { get; set; }
        [FbProto(31)]
        public int AuthorityLevel { get; set; }
        /// <summary>
        /// These three flags have no FbProto index, and they start at fixed defaults: HasMedia is
        /// true, while IsSharable and HasXma are false, unless a caller sets them.
        /// </summary>
        public bool HasMedia { get; set; } = true;
        public bool IsSharable { get; set; } = false;
        public bool HasXma { get; set; } = false;

    }
}
