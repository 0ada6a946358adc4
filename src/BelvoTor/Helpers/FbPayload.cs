/*
 * Declares six plain classes that each hold one kind of record as settable auto-properties, with
 * no methods, constructors or validation. Every property carries an FbProto attribute with an
 * integer, and within each class every integer is used once. The integers are neither ascending
 * nor contiguous, and the same integer names different properties in different classes. The
 * classes hold no references to each other; all but UpdateThreadSnippet share the string
 * properties ThreadKey and MessageId, and the four attachment-side classes also share
 * AttachmentFbid. An unset property keeps its type default: null for strings, 0 for int, long and
 * double, and false for bool.
 */
using System;
using Newtonsoft.Json;

namespace BelvoTor.Helpers;

/// <summary>
/// This is a record for one message of a conversation.
/// </summary>
public class InsertMessage
{
	/// <summary>
	/// The numbers in this class have gaps (0, 3, 8, 10, 23), so a new property can take a skipped
	/// number as long as it stays unique within this class.
	/// </summary>
	[FbProto(0)]
	public string text { get; set; }

	/// <summary>
	/// ThreadKey and MessageId are strings in every class that has them, so numeric-looking keys
	/// keep any leading zeros and are not bounded by the range of long.
	/// </summary>
	[FbProto(3)]
	public string ThreadKey { get; set; }

	[FbProto(8)]
	public string MessageId { get; set; }

	[FbProto(10)]
	public string SenderId { get; set; }

	[FbProto(23)]
	public string ReplySourceId { get; set; }
}

/// <summary>
/// ThreadKey, MessageId and AttachmentFbid are declared first but carry higher numbers (27, 32, 34)
/// than most content fields, so declaration order does not follow the numbers here. Keep each
/// number unique when reordering or adding properties.
/// </summary>
public class InsertBlobAttachment
{
	[FbProto(27)]
	public string ThreadKey { get; set; }

	[FbProto(32)]
	public string MessageId { get; set; }

	[FbProto(34)]
	public string AttachmentFbid { get; set; }

	[FbProto(0)]
	public string Filename { get; set; }

	/// <summary>
	/// Declared long, so sizes above int's limit of 2,147,483,647 fit. An unset value reads as 0,
	/// the same as an explicit zero size.
	/// </summary>
	[FbProto(1)]
	public long Filesize { get; set; }

	[FbProto(2)]
	public bool HasMedia { get; set; }

	[FbProto(3)]
	public string PlayableUrl { get; set; }

	[FbProto(4)]
	public string PlayableUrlFallback { get; set; }

	/// <summary>
	/// Like every expiration and timestamp property in this file, this is a long that defaults to
	/// 0, so a zero cannot be told apart from a missing value.
	/// </summary>
	[FbProto(5)]
	public long PlayableUrlExpirationTimestampMs { get; set; }

	[FbProto(6)]
	public string PlayableUrlMimeType { get; set; }

	[FbProto(7)]
	public string DashManifest { get; set; }

	[FbProto(8)]
	public string PreviewUrl { get; set; }

	[FbProto(9)]
	public string PreviewUrlFallback { get; set; }

	[FbProto(10)]
	public long PreviewUrlExpirationTimestampMs { get; set; }

	[FbProto(11)]
	public string PreviewUrlMimeType { get; set; }

	[FbProto(13)]
	public string MiniPreview { get; set; }

	[FbProto(14)]
	public int PreviewWidth { get; set; }

	[FbProto(15)]
	public int PreviewHeight { get; set; }

	[FbProto(16)]
	public string AttributionAppId { get; set; }

	[FbProto(17)]
	public string AttributionAppName { get; set; }

	[FbProto(18)]
	public string AttributionAppIcon { get; set; }

	[FbProto(19)]
	public string AttributionAppIconFallback { get; set; }

	[FbProto(20)]
	public long AttributionAppIconUrlExpirationTimestampMs { get; set; }

	[FbProto(21)]
	public string LocalPlayableUrl { get; set; }

	[FbProto(22)]
	public long PlayableDurationMs { get; set; }

	[FbProto(23)]
	public int AttachmentIndex { get; set; }

	[FbProto(24)]
	public string AccessibilitySummaryText { get; set; }

	[FbProto(25)]
	public bool IsPreviewImage { get; set; }

	[FbProto(26)]
	public string OriginalFileHash { get; set; }

	[FbProto(29)]
	public int AttachmentType { get; set; }

	[FbProto(31)]
	public long TimestampMs { get; set; }

	[FbProto(33)]
	public string OfflineAttachmentId { get; set; }

	[FbProto(35)]
	public bool HasXma { get; set; }

	[FbProto(36)]
	public int XmaLayoutType { get; set; }

	[FbProto(37)]
	public int XmasTemplateType { get; set; }

	[FbProto(38)]
	public string TitleText { get; set; }

	[FbProto(39)]
	public string SubtitleText { get; set; }

	[FbProto(40)]
	public string DescriptionText { get; set; }

	[FbProto(41)]
	public string SourceText { get; set; }

	[FbProto(42)]
	public long FaviconUrlExpirationTimestampMs { get; set; }

	[FbProto(44)]
	public bool IsBorderless { get; set; }

	[FbProto(45)]
	public string PreviewUrlLarge { get; set; }

	/// <summary>
	/// This is the only double-typed property in the file, and it reads 0.0 when unset.
	/// </summary>
	[FbProto(46)]
	public double SamplingFrequencyHz { get; set; }

	[FbProto(47)]
	public string WaveformData { get; set; }

	[FbProto(48)]
	public int AuthorityLevel { get; set; }
}

/// <summary>
/// Many property names repeat from InsertBlobAttachment under different numbers. For example,
/// ThreadKey is 25 here and 27 there, and Filename is 1 here and 0 there, so numbers cannot be
/// copied between the two classes.
/// </summary>
public class InsertXmaAttachment
{

	[FbProto(25)]
	public string ThreadKey { get; set; }

	[FbProto(30)]
	public string MessageId { get; set; }

	[FbProto(32)]
	public string AttachmentFbid { get; set; }

	[FbProto(1)]
	public string Filename { get; set; }

	[FbProto(2)]
	public long Filesize { get; set; }

	[FbProto(3)]
	public bool IsSharable { get; set; }

	[FbProto(4)]
	public string PlayableUrl { get; set; }

	[FbProto(5)]
	public string PlayableUrlFallback { get; set; }

	[FbProto(6)]
	public long PlayableUrlExpirationTimestampMs { get; set; }

	[FbProto(7)]
	public string PlayableUrlMimeType { get; set; }

	[FbProto(8)]
	public string PreviewUrl { get; set; }

	[FbProto(9)]
	public string PreviewUrlFallback { get; set; }

	[FbProto(10)]
	public long PreviewUrlExpirationTimestampMs { get; set; }

	[FbProto(11)]
	public string PreviewUrlMimeType { get; set; }

	[FbProto(13)]
	public int PreviewWidth { get; set; }

	[FbProto(14)]
	public int PreviewHeight { get; set; }

	[FbProto(15)]
	public string AttributionAppId { get; set; }

	[FbProto(16)]
	public string AttributionAppName { get; set; }

	[FbProto(17)]
	public string AttributionAppIcon { get; set; }

	[FbProto(18)]
	public string AttributionAppIconFallback { get; set; }

	[FbProto(19)]
	public long AttributionAppIconUrlExpirationTimestampMs { get; set; }

	[FbProto(20)]
	public int AttachmentIndex { get; set; }

	[FbProto(21)]
	public string AccessibilitySummaryText { get; set; }

	[FbProto(22)]
	public bool ShouldRespectServerPreviewSize { get; set; }

	[FbProto(23)]
	public string SubtitleIconUrl { get; set; }

	[FbProto(24)]
	public bool ShouldAutoplayVideo { get; set; }

	[FbProto(27)]
	public int AttachmentType { get; set; }

	[FbProto(29)]
	public long TimestampMs { get; set; }

	[FbProto(31)]
	public string OfflineAttachmentId { get; set; }

	[FbProto(33)]
	public int XmaLayoutType { get; set; }

	[FbProto(34)]
	public int XmasTemplateType { get; set; }

	[FbProto(35)]
	public string CollapsibleId { get; set; }

	[FbProto(36)]
	public string DefaultCtaId { get; set; }

	[FbProto(37)]
	public string DefaultCtaTitle { get; set; }

	[FbProto(38)]
	public string DefaultCtaType { get; set; }

	/// <summary>
	/// Three call-to-action slots follow in blocks of four numbers (40–43, 45–48, 50–53), leaving
	/// 39, 44 and 49 free. Each AttachmentCtaNId is a plain string that can be matched against
	/// InsertAttachmentCta.CtaId, since no object reference links them.
	/// </summary>
	[FbProto(40)]
	public string AttachmentCta1Id { get; set; }

	[FbProto(41)]
	public string Cta1Title { get; set; }

	[FbProto(42)]
	public string Cta1IconType { get; set; }

	[FbProto(43)]
	public string Cta1Type { get; set; }

	[FbProto(45)]
	public string AttachmentCta2Id { get; set; }

	[FbProto(46)]
	public string Cta2Title { get; set; }

	[FbProto(47)]
	public string Cta2IconType { get; set; }

	[FbProto(48)]
	public string Cta2Type { get; set; }

	[FbProto(50)]
	public string AttachmentCta3Id { get; set; }

	[FbProto(51)]
	public string Cta3Title { get; set; }

	[FbProto(52)]
	public string Cta3IconType { get; set; }

	[FbProto(53)]
	public string Cta3Type { get; set; }

	[FbProto(54)]
	public string ImageUrl { get; set; }

	[FbProto(55)]
	public string ImageUrlFallback { get; set; }

	[FbProto(56)]
	public long ImageUrlExpirationTimestampMs { get; set; }

	[FbProto(57)]
	public string ActionUrl { get; set; }

	[FbProto(58)]
	public string TitleText { get; set; }

	[FbProto(59)]
	public string SubtitleText { get; set; }

	[FbProto(60)]
	public string SubtitleDecorationType { get; set; }

	[FbProto(61)]
	public int MaxTitleNumOfLines { get; set; }

	[FbProto(62)]
	public int MaxSubtitleNumOfLines { get; set; }

	[FbProto(63)]
	public string DescriptionText { get; set; }

	[FbProto(64)]
	public string SourceText { get; set; }

	[FbProto(65)]
	public string FaviconUrl { get; set; }

	[FbProto(66)]
	public string FaviconUrlFallback { get; set; }

	[FbProto(67)]
	public long FaviconUrlExpirationTimestampMs { get; set; }

	/// <summary>
	/// Numbering jumps from 67 to 100 here, so numbers 68–99 are unused in this class.
	/// </summary>
	[FbProto(100)]
	public bool IsBorderless { get; set; }

	[FbProto(101)]
	public string HeaderImageUrlMimeType { get; set; }

	[FbProto(102)]
	public string HeaderTitle { get; set; }

	[FbProto(103)]
	public string HeaderSubtitleText { get; set; }

	[FbProto(104)]
	public string HeaderImageUrl { get; set; }

	[FbProto(105)]
	public string HeaderImageUrlFallback { get; set; }

	[FbProto(106)]
	public long HeaderImageUrlExpirationTimestampMs { get; set; }

	[FbProto(107)]
	public string PreviewImageDecorationType { get; set; }

	[FbProto(108)]
	public bool ShouldHighlightHeaderTitleInTitle { get; set; }

	[FbProto(109)]
	public string TargetId { get; set; }

	/// <summary>
	/// Numbers 110, 111 and 113 are unused, since 109 is followed by 112 and then 114.
	/// </summary>
	[FbProto(112)]
	public string AttachmentLoggingType { get; set; }

	[FbProto(114)]
	public string PreviewUrlLarge { get; set; }

	[FbProto(115)]
	public string BodyText { get; set; }

	[FbProto(116)]
	public string GatingType { get; set; }

	[FbProto(117)]
	public string GatingTitle { get; set; }

	[FbProto(118)]
	public long TargetExpiryTimestampMs { get; set; }

	[FbProto(119)]
	public long CountdownTimestampMs { get; set; }

	[FbProto(120)]
	public bool ShouldBlurSubattachments { get; set; }

	[FbProto(121)]
	public string VerifiedType { get; set; }

	[FbProto(122)]
	public string CaptionBodyText { get; set; }

	[FbProto(123)]
	public bool IsPublicXma { get; set; }

	[FbProto(124)]
	public int ReplyCount { get; set; }

	[FbProto(125)]
	public string XmaDataclass { get; set; }

	[FbProto(126)]
	public long PreviewOverlayCountdownExpiry { get; set; }

	[FbProto(127)]
	public string StickerType { get; set; }

	[FbProto(128)]
	public int AuthorityLevel { get; set; }
}

/// <summary>
/// Each instance holds one call-to-action. AttachmentFbid, AttachmentIndex, ThreadKey and MessageId
/// are its only values that tie it to attachment or message records, and number 4 is unused.
/// </summary>
public class InsertAttachmentCta
{
	[FbProto(0)]
	public string CtaId { get; set; }

	[FbProto(1)]
	public string AttachmentFbid { get; set; }

	/// <summary>
	/// This int defaults to 0, so an unset index cannot be told apart from an explicit 0 when
	/// matching against the AttachmentIndex of an attachment record.
	/// </summary>
	[FbProto(2)]
	public int AttachmentIndex { get; set; }

	[FbProto(3)]
	public string ThreadKey { get; set; }

	[FbProto(5)]
	public string MessageId { get; set; }

	[FbProto(6)]
	public string Title { get; set; }

	[FbProto(7)]
	public string Type { get; set; }

	[FbProto(8)]
	public string PlatformToken { get; set; }

	[FbProto(9)]
	public string ActionUrl { get; set; }

	[FbProto(10)]
	public string NativeUrl { get; set; }

	[FbProto(11)]
	public string UrlWebviewType { get; set; }

	[FbProto(12)]
	public string ActionContentBlob { get; set; }

	[FbProto(13)]
	public bool EnableExtensions { get; set; }

	[FbProto(14)]
	public string ExtensionHeightType { get; set; }

	[FbProto(15)]
	public string TargetId { get; set; }
}

/// <summary>
/// The three call-to-action blocks here use 35–38, 40–43 and 45–48, five lower than the matching
/// blocks in InsertXmaAttachment, so the two layouts cannot share numbers.
/// </summary>
public class InsertAttachmentItem
{
	[FbProto(0)]
	public string AttachmentFbid { get; set; }

	[FbProto(1)]
	public int AttachmentIndex { get; set; }

	[FbProto(2)]
	public string ThreadKey { get; set; }

	[FbProto(4)]
	public string MessageId { get; set; }

	/// <summary>
	/// Declared out of numeric order; its number 31 falls between DefaultActionUrl (30) and
	/// DefaultWebviewHeightRatio (33).
	/// </summary>
	[FbProto(31)]
	public bool DefaultActionEnableExtensions { get; set; }

	[FbProto(7)]
	public string OriginalPageSenderId { get; set; }

	[FbProto(8)]
	public string TitleText { get; set; }

	[FbProto(9)]
	public string SubtitleText { get; set; }

	[FbProto(12)]
	public string BodyText { get; set; }

	[FbProto(13)]
	public string PlayableUrl { get; set; }

	[FbProto(14)]
	public string PlayableUrlFallback { get; set; }

	[FbProto(15)]
	public long PlayableUrlExpirationTimestampMs { get; set; }

	[FbProto(16)]
	public string PlayableUrlMimeType { get; set; }

	[FbProto(17)]
	public string DashManifest { get; set; }

	[FbProto(18)]
	public string PreviewUrl { get; set; }

	[FbProto(19)]
	public string PreviewUrlFallback { get; set; }

	[FbProto(20)]
	public long PreviewUrlExpirationTimestampMs { get; set; }

	[FbProto(21)]
	public string PreviewUrlMimeType { get; set; }

	[FbProto(22)]
	public int PreviewWidth { get; set; }

	[FbProto(23)]
	public int PreviewHeight { get; set; }

	[FbProto(24)]
	public string ImageUrl { get; set; }

	[FbProto(25)]
	public string DefaultCtaId { get; set; }

	[FbProto(26)]
	public string DefaultCtaTitle { get; set; }

	[FbProto(27)]
	public string DefaultCtaType { get; set; }

	[FbProto(29)]
	public string DefaultButtonType { get; set; }

	[FbProto(30)]
	public string DefaultActionUrl { get; set; }

	[FbProto(33)]
	public string DefaultWebviewHeightRatio { get; set; }

	[FbProto(35)]
	public string AttachmentCta1Id { get; set; }

	[FbProto(36)]
	public string Cta1Title { get; set; }

	[FbProto(37)]
	public string Cta1IconType { get; set; }

	[FbProto(38)]
	public string Cta1Type { get; set; }

	[FbProto(40)]
	public string AttachmentCta2Id { get; set; }

	[FbProto(41)]
	public string Cta2Title { get; set; }

	[FbProto(42)]
	public string Cta2IconType { get; set; }

	[FbProto(43)]
	public string Cta2Type { get; set; }

	[FbProto(45)]
	public string AttachmentCta3Id { get; set; }

	[FbProto(46)]
	public string Cta3Title { get; set; }

	[FbProto(47)]
	public string Cta3IconType { get; set; }

	[FbProto(48)]
	public string Cta3Type { get; set; }

	/// <summary>
	/// The favicon fields take 49–51 directly after the third call-to-action block. In
	/// InsertXmaAttachment the same names sit at 65–67.
	/// </summary>
	[FbProto(49)]
	public string FaviconUrl { get; set; }

	[FbProto(50)]
	public string FaviconUrlFallback { get; set; }

	[FbProto(51)]
	public long FaviconUrlExpirationTimestampMs { get; set; }

	[FbProto(52)]
	public string PreviewUrlLarge { get; set; }
}

/// <summary>
/// Numbering here runs 1 to 6 without gaps and has no 0. There is no ThreadKey or MessageId
/// property, so an instance carries no key linking it to the other records.
/// </summary>
public class UpdateThreadSnippet
{
	[FbProto(1)]
	public string Snippet { get; set; }

	[FbProto(2)]
	public bool IsAdminSnippet { get; set; }

	[FbProto(3)]
	public string SnippetSenderContactId { get; set; }

	[FbProto(4)]
	public bool SnippetHasEmoji { get; set; }

	[FbProto(5)]
	public string ViewedPluginKey { get; set; }

	[FbProto(6)]
	public string ViewedPluginContext { get; set; }
}
