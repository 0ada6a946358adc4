/*
 * Sends outgoing chat messages through a browser page and turns incoming nested JSON rows into
 * contact and inbox records. To send, HandleSendMessage builds a batch of tasks, wraps it in a
 * request envelope, and runs a script in BrowserPage that publishes it on '/ls_req' through
 * window.MqTt, once per sync group. Media is uploaded inside the page before anything is
 * published. To receive, FindContact and GetMessage walk nested JArray data for rows whose first
 * element is "5" and whose second is an operation name, then map fields by position. The static
 * counters TaskId, RequestId and EpochId are read and advanced by each send, and ListContact and
 * LoginedUser decide routing and FromMe. SendBaseMessage and PrepareBinaryMessage encode messages
 * by topic for the MQTT WebSocket client.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.IO;
using System;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelvoTor.Helpers;
using Websocket.Client;
using Microsoft.Playwright;
using Serilog;
using Serilog.Core;
using System.Collections.Generic;
using Serilog.Events;
using ChatManagerShared;
using System.Reactive.Subjects;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Reactive;
using System.Threading.Tasks;
using System.Net.Http.Json;
using static System.Net.Mime.MediaTypeNames;
using System.Text.Json.Serialization;
using static Microsoft.Playwright.Assertions;
using System.Web;
using System.Collections.Specialized;
using System.Transactions;

namespace BelvoTor
{
  public partial class Program
  {
    /// <summary>
    /// Builds one outgoing batch (text, read receipt, optional media) and pushes it through the
    /// page's MQTT client. Any exception is logged and thrown on, so callers learn that a send
    /// failed.
    /// </summary>
    private static async Task HandleSendMessage(string to, string text, string replyId = "", string mediaUrl = "")
    {
      // This name is used only for the debug log and falls back to "(id)". The contact found here
      // is also what picks the sync groups further down.
      var toName = "(" + to + ")";
      var contactMetaBusinessTo = ListContact.FirstOrDefault(x => x.Id == to);
      if(contactMetaBusinessTo != null)
      {
        toName = contactMetaBusinessTo.Displayname + " ("+to+")";
      }
      Log.Debug("SendMessageTo={0} Text={1} Media={2}", toName, text, mediaUrl);
      // TaskId moves on by 4 on every call, which reserves a block. A batch uses at most TaskId,
      // TaskId+1 and TaskId+2, so the blocks of two calls never overlap.
      TaskId += 4;
      RequestId++;
      // EpochId is read once, so both otids and the envelope's epoch_id come from the same value.
      long epochId = EpochId;

      // Stays null in every task, so each task serializes failure_count as JSON null.
      int? failureCount = null;

      // Stays empty when there is no reply, so the payload strings below get nothing spliced in.
      string replyPayload = "";
      if(!string.IsNullOrEmpty(replyId))
      {
        // Starts with a comma so it can be spliced straight after the "text" field of a payload
        // string.
        replyPayload = $",\"reply_metadata\":{{\"reply_source_id\":\"{replyId}\",\"reply_source_type\":1,\"reply_type\":0,\"reply_source_attachment_id\":null}}";
      }

      var tasks = new List<object>();
      if(!string.IsNullOrEmpty(text))
      {
        // thread_id is written unquoted, so `to` must be numeric text to give valid JSON.
        // JsonConvert.ToString adds the quotes and escapes the text. The unquoted
        // {sync_groupigorfb} is only valid JSON once it is replaced by a number.
        tasks.Add(new
        {
          failure_count = failureCount,
          label = "46",
          payload = "{\"thread_id\":" + to + ",\"otid\":\""+(epochId-283072512)+"\",\"source\":4456448,\"send_type\":1,\"sync_group\":{sync_groupigorfb},\"mark_thread_read\":1,\"text\":" + JsonConvert.ToString(text) + replyPayload+",\"initiating_source\":1,\"skip_url_preview_gen\":1,\"text_has_links\":0,\"multitab_env\":0}",
          queue_name = to,
          task_id = TaskId
        });
        // The read-watermark task is added only together with text, so a send with media and no
        // text marks nothing as read through this task.
        tasks.Add(new
        {
          failure_count = failureCount,
          label = "21",
          payload = "{\"thread_id\":" + to + ",\"last_read_watermark_ts\":" + (GenerateUtcTimestamp()) + ",\"sync_group\":{sync_groupigorfb}}",
          queue_name = to,
          task_id = TaskId + 1
        });
      }

      // The media task carries {IMAGEID}, which is replaced inside the page once the upload
      // returns an id, as {sync_groupigorfb} is there. Its otid differs from the text task's, so
      // both can share one epoch.
      if(!string.IsNullOrEmpty(mediaUrl))
      {
        // Uses task_id TaskId+2 even when there is no text, so each kind of task keeps a fixed
        // offset inside the reserved block.
        tasks.Add(new
        {
          failure_count = failureCount,
          label = "46",
          payload = "{\"thread_id\":" + to + ",\"otid\":\""+(epochId-273072512)+"\",\"source\":4456448,\"send_type\":3,\"sync_group\":{sync_groupigorfb},\"mark_thread_read\":0,\"text\":null"+replyPayload+",\"attachment_fbids\":[{IMAGEID}]}",
          queue_name = to,
          task_id = TaskId + 2
        });
      }
      
      // The batch's epoch_id is the snapshot plus one. The tasks serialize as an array in the
      // order they were added.
      var msgPayload = new
      {
        epoch_id = epochId+1,
        tasks = tasks,
        version_id = MetaBusinessVersionId
      };

      // The batch is stored as a JSON string inside the envelope, so its quotes are escaped. The
      // braces of {sync_groupigorfb} and {IMAGEID} are left as they are, which lets later plain
      // string replacement still find them.
      var msg = new
      {
        app_id = "<APP_ID>",
        payload = JsonConvert.SerializeObject(msgPayload),
        request_id = RequestId,
        type = 3
      };

      // An unknown contact gets both "127" and "205", so the same batch is published twice. A
      // contact whose IgId is empty or "0" gets "205" only. Any other IgId, for example "12345",
      // gets "127" only.
      var syncGroups = contactMetaBusinessTo == null ? new[] { "127", "205" } : string.IsNullOrEmpty(contactMetaBusinessTo.IgId) || contactMetaBusinessTo.IgId == "0" ? new[] { "205" } : new[] { "127" };
    
      try
      {
      
        // With media, the whole batch (text tasks included) is published only from the upload
        // callback, once for each sync group. If the upload errors or yields no id, nothing is
        // sent, not even the text.
        if(!string.IsNullOrEmpty(mediaUrl))
        {
          // The whole file is held in memory as base64 and written into the script text, so the
          // script grows with the file size.
          var imageBase64 = await DownloadMediaAsBase64Async(mediaUrl);
          var nameFile = Path.GetFileName(mediaUrl);
          // The MIME type is guessed from the extension of the last path segment of the url.
          var mimeType = HeyRed.Mime.MimeTypesMap.GetMimeType(nameFile);
          // The page script posts the file as form data. For each metadata entry it takes video_id
          // over image_id, and the last entry wins. It publishes only when the id is non-zero: for
          // each group it replaces every sync placeholder and the single {IMAGEID}. Because the
          // upload handler runs later inside the page, evaluation returns before the publish. An
          // upload failure therefore never reaches the catch below.
          var funcSendImage = $$"""

const request = require('AsyncRequest');
var requestImageData = createFormDataWithFile({{JsonConvert.ToString(nameFile)}},"{{imageBase64}}",{{JsonConvert.ToString(mimeType)}});
var reqImage = new request().setAllowCrossOrigin(true).setAllowCrossPageTransition(false).setURI("/ajax/mercury/upload.php").setRawData(requestImageData).setStatusElement(undefined).setHandler((a,b)=>{
    if(a.error==0){
        var imageId = 0;
        if(a.payload){
console.log(a.payload);
            for (let key in a.payload.metadata) {
                if (a.payload.metadata.hasOwnProperty(key)) { // Check if the property belongs to the object itself
                    var item = a.payload.metadata[key];
                    if(item.video_id){
                    imageId = item.video_id;
                    }else{
                    imageId = item.image_id;
                    }
                }
            }
        }
        if(imageId!=0){
            for (const syncGroup of {{JsonConvert.SerializeObject(syncGroups)}}) {
                var payloadString = JSON.stringify({{JsonConvert.SerializeObject(msg)}});
                payloadString = payloadString.replaceAll("{sync_groupigorfb}",syncGroup).replace("{IMAGEID}",`${imageId}`);
                window.MqTt.$32('/ls_req',payloadString,1,null);
            }
        }else{
            console.log(`error imageId ${imageId}`)
        }
    }
}).setErrorHandler((a,b)=>{}).setUploadProgressHandler((a,b)=>{}).setInitialHandler((a,b)=>{});
reqImage.send();
""";

          // Wrapping the body in an arrow function makes Playwright call it, rather than evaluate
          // it as an expression.
          var scriptSendImage = "() => {" + funcSendImage + "}";
          await BrowserPage.EvaluateAsync(scriptSendImage);
        }
        else
        {
          // Serialized once. For each group the placeholder is replaced in the string, which is
          // then embedded as a JS object literal. JSON.stringify turns it back into the string
          // that $32 publishes.
          string strMsg = JsonConvert.SerializeObject(msg);
          foreach(var syncGroup in syncGroups)
          {
            var script = "() => window.MqTt.$32('/ls_req',JSON.stringify(" + strMsg.Replace("{sync_groupigorfb}",syncGroup) + "),1,null);";
            await BrowserPage.EvaluateAsync(script);
          }
        }
      }
      catch(Exception e)
      {
        Log.Error(e, "Error send message");
        // A plain throw keeps the original stack trace for the caller.
        throw;
      }
    }

    /// <summary>
    /// Returns the unescaped "u" query parameter, or the url itself when there is no query or no
    /// "u". A relative url makes the Uri constructor throw.
    /// </summary>
    private static string ExtractUrlPost(string url)
    {
      // A null url is passed back as null without building a Uri.
      if(url == null)return null;
      Uri myUri = new Uri(url);
      NameValueCollection queryParameters = HttpUtility.ParseQueryString(myUri.Query);
      if(queryParameters.Get("u")==null)return url;
      string uValue = Uri.UnescapeDataString(queryParameters.Get("u"));
      return uValue;

    }

    /// <summary>
    /// Returns the token's text, or null when the key is absent. The key must match exactly. A
    /// string token comes back without quotes, and an object or array comes back as JSON text.
    /// </summary>
    private static string GetValueJObject(JObject jObject,string key)
    {
      if (jObject.TryGetValue(key, out JToken token))
      {
        return token.ToString();
      }
      else
      {
        return null;
      }
    
    }  


    /// <summary>
    /// Collects every verifyContactRowExists row at any depth and maps each one with more than 22
    /// elements to a contact. The contacts are listed in the order found, and duplicates are kept.
    /// </summary>
    private static List<MetaBusinessContact> FindContact(JArray jArray)
    {
      var target = "verifyContactRowExists";
      var contactArray = new List<JArray>();
      var contactList = new List<MetaBusinessContact>();
      // A row is [5, "name", arg0, arg1, ...]; any other array is walked into.
      void push(JToken token)
      {
        if(token is not JArray row)
        {
          return;
        }
        // A matching row is not searched further, so any rows nested inside it are ignored.
        if(row.Count > 1 && row[0].ToString() == "5" && row[1].ToString() == target)
        {
          contactArray.Add(row);
        }
        else
        {
          foreach (var item in row)
          {
            push(item);
          }
        }
      }
      push(jArray);
      if (contactArray.Count > 0)
      {
        foreach (var itemContact in contactArray)
        {
          // Rows with 22 or fewer elements are skipped, which keeps the reads at indices 2, 4, 5,
          // 10 and 18 in range.
          if(itemContact.Count > 22) // nilai jumlahnya patokannya ini
          {

            // Fields start as empty strings. IgId stays unset unless the flag check below matches.
            var contactMetaBusiness = new MetaBusinessContact { Displayname = "", Id = "", Image = ""};
            // Element 2 holds the id at its index 1. If element 2 is not an array, the contact
            // keeps Id "".
            if(itemContact[2].Type == JTokenType.Array)
            {
              var contactJsonArray = (JArray)itemContact[2];
              // IgId is set, equal to Id, only when element 18 is an array whose second value is
              // "2097664". Every other branch sets Id alone.
              if(itemContact[18].Type == JTokenType.Array)
              {
                var contactJsonArray2 = (JArray)itemContact[18];
                if(contactJsonArray2.Count > 1)
                {
                  var valuenya = contactJsonArray2[1].ToString();
                  if(valuenya == "2097664")
                  {
                    contactMetaBusiness.IgId = contactJsonArray[1].ToString();
                    contactMetaBusiness.Id = contactJsonArray[1].ToString();
                  }
                  else
                  {
                    contactMetaBusiness.Id = contactJsonArray[1].ToString();
                  }
                }
                else
                {
                    contactMetaBusiness.Id = contactJsonArray[1].ToString();
                }
              }
              else
              {
                  contactMetaBusiness.Id = contactJsonArray[1].ToString();
              }
            }
            
            if(itemContact[4].Type == JTokenType.String)
            {
              // Turns escaped "\/" sequences back into plain slashes.
              contactMetaBusiness.Image = itemContact[4].ToString().Replace("\\/","/");
            }

            if(itemContact[5].Type == JTokenType.String)
              contactMetaBusiness.Displayname = itemContact[5].ToString();

            // Element 10 is the fallback name when element 5 is missing, is not a string, or is
            // empty.
            if(string.IsNullOrEmpty(contactMetaBusiness.Displayname))
            {
              if(itemContact[10].Type == JTokenType.String)
                contactMetaBusiness.Displayname = itemContact[10].ToString();
            }

            contactList.Add(contactMetaBusiness);
          }
        }
      }

      return contactList;
    }
    
    /// <summary>
    /// Returns one MetaBusinessInbox that merges every recognised row kind in the payload, or null
    /// when no kind is found or the type cannot be settled. Row kinds are read either by FbMapper
    /// or by raw index.
    /// </summary>
    private static async Task<MetaBusinessInbox> GetMessage(JArray jArray)
    {
      var target = new List<String> { "insertMessage", "insertAttachment", "insertXmaAttachment","insertBlobAttachment","insertAttachmentCta","insertStickerAttachment","updateThreadSnippet" };
      MetaBusinessInbox? msgInbox = null;
      var msgList = new Dictionary<String, JArray>();
      // Keeps the first row of each name in target; any other array is walked into.
      void push(JToken token)
      {
        if(token is not JArray row)
        {
          return;
        }
        if(row.Count > 1 && row[0].ToString() == "5" && target.Contains(row[1].ToString()))
        {
          // TryAdd keeps only the first row of each kind, so a later row of the same kind in the
          // same payload is ignored.
          msgList.TryAdd(row[1].ToString(), row);
        }
        else
        {
          foreach (var item in row)
          {
            push(item);
          }
        }
      }
      push(jArray);
      if (msgList.Count > 0)
      {
        msgInbox = new MetaBusinessInbox();
        // The cases write to one shared object, and later cases can overwrite Type, MediaUrl, Text
        // and the names set by earlier ones.
        foreach (var msg in msgList.ToList())
        {
          var label = msg.Key;
          var itemMsg = msg.Value;
          switch (label)
          {
            case "insertMessage":
              // Skip(2) drops the "5" marker and the operation name, so FbMapper sees only the
              // arguments.
              var cleanArray = itemMsg.Skip(2).ToList();
              var messageParsed = FbMapper.MapFromList<InsertMessage>(cleanArray);
              if (messageParsed.text != null)
              {
                msgInbox.Type = InboxTypeEnum.Text;
                msgInbox.Text = messageParsed.text;
              }
              if (messageParsed.SenderId != null)
              {
                msgInbox.IdFrom = messageParsed.SenderId;
              }
              if (messageParsed.ThreadKey != null)
              {
                msgInbox.IdTo = messageParsed.ThreadKey;
              }
              if (messageParsed.MessageId != null)
              {

                msgInbox.IdMessage = messageParsed.MessageId;
              }
              if (messageParsed.ReplySourceId != null)
              {
                msgInbox.ReplyId = messageParsed.ReplySourceId;
              }

              break;
            case "insertBlobAttachment":
              // Type is picked by substring in this order: "image", then "audio", then "video". A
              // name like "audio_clip.mp4" becomes Audio, and a name with none of the three leaves
              // Type unchanged. MediaUrl becomes a JSON object whose FileSize is always "0 KB".
              var itemMsgBlob = itemMsg.Skip(2).ToList();
              var insertBlobAttachment = FbMapper.MapFromList<InsertBlobAttachment>(itemMsgBlob);
              var blobMedia = new Dictionary<string, object>();
              if (insertBlobAttachment.Filename != null)
              {
                var fileName = insertBlobAttachment.Filename;
                if (fileName.Contains("image"))
                {
                  msgInbox.Type = InboxTypeEnum.Image;
                }
                else if (fileName.Contains("audio"))
                {
                  msgInbox.Type = InboxTypeEnum.Audio;
                }
                else if (fileName.Contains("video"))
                {
                  msgInbox.Type = InboxTypeEnum.Video;
                }
                blobMedia.Add("OriginalName", fileName);
                msgInbox.MediaName = fileName;
              }

              if (insertBlobAttachment.PlayableUrl != null)
              {
                blobMedia.Add("Filename", insertBlobAttachment.PlayableUrl);
              }

              if (insertBlobAttachment.PlayableUrlMimeType != null)
              {
                msgInbox.MediaType = insertBlobAttachment.PlayableUrlMimeType;
              }
              blobMedia.Add("FileSize", "0 KB");
              msgInbox.MediaUrl = JsonConvert.SerializeObject(blobMedia);
              break;
            case "insertAttachment":
              // This case reads the unskipped row, so indices 7, 10 and 39 count the marker and
              // the name. The row needs at least 40 elements, or indexing throws.
              var url = "";
              var mimeType = "";
              var idPesan = "";
              if(itemMsg[7].Type == JTokenType.String)
              {
                url = itemMsg[7].ToString();
              }
              if(itemMsg[10].Type == JTokenType.String)
              {
                mimeType = itemMsg[10].ToString();
              }
              if(itemMsg[39].Type == JTokenType.String)
              {
                idPesan = itemMsg[39].ToString();
              }

              if(!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(mimeType) && !string.IsNullOrEmpty(idPesan))
              {
                // Downloads the file and uploads it again. Any HTTP or upload exception propagates
                // out of GetMessage.
                var urlFile = await DownloadMediaToObsalin(url,mimeType,idPesan);
                if(!string.IsNullOrEmpty(urlFile))
                {
                  // Any MIME type without "image" in it, audio included, is recorded as Video.
                  if(mimeType.ToLower().Contains("image"))
                  {
                    msgInbox.Type = InboxTypeEnum.Image;
                  }
                  else
                  {
                    msgInbox.Type = InboxTypeEnum.Video;
                  }
                  msgInbox.MediaUrl = urlFile;
                  msgInbox.MediaType = mimeType;
                }
              }
              break;
            case "insertXmaAttachment":
              // Later checks override earlier ones here. A header or favicon url replaces the JSON
              // MediaUrl with a plain url, and a caption sets Displayname over the header
              // subtitle.
              var cleanArrayXmaAttachment = itemMsg.Skip(2).ToList();
              var insertXmaAttachment = FbMapper.MapFromList<InsertXmaAttachment>(cleanArrayXmaAttachment);
             
              if (insertXmaAttachment.PlayableUrl != null)
              {
                var xmaMedia = new Dictionary<string, object>();

                msgInbox.Type = InboxTypeEnum.Sticker;
                xmaMedia.Add("Filename", insertXmaAttachment.PlayableUrl);
                if (insertXmaAttachment.PlayableUrlMimeType != null)
                {
                  msgInbox.MediaType = insertXmaAttachment.PlayableUrlMimeType;
                }
                xmaMedia.Add("OriginalName", "");
                xmaMedia.Add("FileSize", "0 KB");
                msgInbox.MediaUrl = JsonConvert.SerializeObject(xmaMedia);
              }


              if (insertXmaAttachment.HeaderTitle != null)
              {
                msgInbox.Username = insertXmaAttachment.HeaderTitle;
                if (insertXmaAttachment.HeaderSubtitleText != null)
                {
                  msgInbox.Type = InboxTypeEnum.Profile;
                  msgInbox.Displayname = insertXmaAttachment.HeaderSubtitleText;
                }
                if (insertXmaAttachment.HeaderImageUrl != null)
                {
                  msgInbox.MediaUrl = insertXmaAttachment.HeaderImageUrl;
                }
              }
        
              if (insertXmaAttachment.CaptionBodyText != null)
              {
                msgInbox.Displayname = insertXmaAttachment.CaptionBodyText;
                if (insertXmaAttachment.TitleText != null)
                {
                  msgInbox.Username = insertXmaAttachment.TitleText;
                }

                if (insertXmaAttachment.FaviconUrl != null)
                {
                  msgInbox.MediaUrl = insertXmaAttachment.FaviconUrl;
                }

              }
              else if (insertXmaAttachment.TitleText != null)
              {
                  // The title is put before any text that insertMessage already stored, separated
                  // by a blank line.
                  if(string.IsNullOrEmpty(msgInbox.Text))
                  {
                    msgInbox.Text = insertXmaAttachment.TitleText;
                  }
                  else
                  {
                    msgInbox.Text = insertXmaAttachment.TitleText + "\n\n" + msgInbox.Text;
                  }
                
              }

              if (insertXmaAttachment.HeaderImageUrl != null)
              {
                msgInbox.ThumbUrl = insertXmaAttachment.HeaderImageUrl;
              }

              // PreviewUrl, when present, wins over HeaderImageUrl as the thumbnail.
              if (insertXmaAttachment.PreviewUrl != null)
              {
                msgInbox.ThumbUrl = insertXmaAttachment.PreviewUrl;
              }


              break;
            case "insertStickerAttachment":
          
              var cleanArrayStickerAttachment = itemMsg.Skip(2).ToList();
              // PlayableUrl is preferred; PreviewUrl is used only when there is no playable url.
              var insertStickerAttachment = FbMapper.MapFromList<InsertStickerAttachment>(cleanArrayStickerAttachment);
             
              if (insertStickerAttachment.PlayableUrl != null)
              {
                var stickerMedia = new Dictionary<string, object>();

                msgInbox.Type = InboxTypeEnum.Sticker;
                stickerMedia.Add("Filename", insertStickerAttachment.PlayableUrl);
                if (insertStickerAttachment.PlayableUrlMimeType != null)
                {
                  msgInbox.MediaType = insertStickerAttachment.PlayableUrlMimeType;
                }
                stickerMedia.Add("OriginalName", "");
                stickerMedia.Add("FileSize", "0 KB");
                msgInbox.MediaUrl = JsonConvert.SerializeObject(stickerMedia);
              }
              else if (insertStickerAttachment.PreviewUrl != null)
              {
                var previewMedia = new Dictionary<string, object>();
                msgInbox.Type = InboxTypeEnum.Sticker;
                previewMedia.Add("Filename", insertStickerAttachment.PreviewUrl);
                if (insertStickerAttachment.PreviewUrlMimeType != null)
                {
                  msgInbox.MediaType = insertStickerAttachment.PreviewUrlMimeType;
                }

                previewMedia.Add("OriginalName", "");
                previewMedia.Add("FileSize", "0 KB");
                msgInbox.MediaUrl = JsonConvert.SerializeObject(previewMedia);
              }



              break;
            case "insertAttachmentCta":
              var cleanArrayAttachmentCta = itemMsg.Skip(2).ToList();
              // CTA types not listed leave Type unchanged. ActionUrl and NativeUrl are stored only
              // when Type already matches Post or Profile at this point, whether it was set by
              // this switch or by an earlier case.
              var insertAttachmentCta = FbMapper.MapFromList<InsertAttachmentCta>(cleanArrayAttachmentCta);
              if(insertAttachmentCta.Type != null)
              {
                switch (insertAttachmentCta.Type)
                {
                  case "xma_web_url":
                    msgInbox.Type = InboxTypeEnum.Post;
                    break;
                  case "igd_web_post_share":
                    msgInbox.Type = InboxTypeEnum.Post;
                    break;
                  case "xma_open_native":
                    msgInbox.Type = InboxTypeEnum.Profile;
                    break;
                  case "xma_montage_share":
                    msgInbox.Type = InboxTypeEnum.Post;
                    break;
                }
              }
              if (insertAttachmentCta.ActionUrl != null)
              {
                if(msgInbox.Type == InboxTypeEnum.Post)
                {
                  msgInbox.PostUrl = insertAttachmentCta.ActionUrl;
                }
              }
              if (insertAttachmentCta.NativeUrl != null)
              {
                if(msgInbox.Type == InboxTypeEnum.Profile)
                {
                  msgInbox.ProfileUrl = insertAttachmentCta.NativeUrl;
                  // A note link is replaced by a profile page url built from Username. If Username
                  // is null, the url ends at the slash.
                  if (msgInbox.ProfileUrl.Contains("instagram://direct-notes?note_pk"))
                  {
                    msgInbox.ProfileUrl = "https://www.instagram.com/"+msgInbox.Username;
                  }
                }
              }

              break;
          }
         
        }
      }

      if (msgInbox != null)
      {
        // A NotSetYet type with text becomes StickerNotFound. With no text, the thread snippet is
        // tried as plain text.
        if (msgInbox.Type == InboxTypeEnum.NotSetYet)
        {
          if(!string.IsNullOrEmpty(msgInbox.Text))
          {
            msgInbox.Type = InboxTypeEnum.StickerNotFound;
          }
          else
          {
            if (msgList.ContainsKey("updateThreadSnippet"))
            {
              var itemMsg = msgList["updateThreadSnippet"];
              var cleanArray = itemMsg.Skip(2).ToList();
              var updateThreadSnippet = FbMapper.MapFromList<UpdateThreadSnippet>(cleanArray);
              if (updateThreadSnippet.Snippet != null)
              {
                msgInbox.Type = InboxTypeEnum.Text;
                msgInbox.Text = updateThreadSnippet.Snippet;
                // This early return skips the FromMe step below, so FromMe keeps its default
                // value.
                return msgInbox;
              }
            }

            // Logs the whole raw payload, so that unmapped shapes can be inspected, and discards
            // the record.
            Log.Error("Message Type Undefined");
            Log.Error(JsonConvert.SerializeObject(jArray));
            msgInbox = null;
            return msgInbox;
          }

        }
        
        // FromMe is true when the sender matches either the logged-in user's Id or their IgId, and
        // false in every other case, including when no user is logged in.
        if (LoginedUser != null)
        {
           if(msgInbox.IdFrom == LoginedUser.Id || msgInbox.IdFrom == LoginedUser.IgId)
           {
             msgInbox.FromMe = true;
           }
           else
           {
             msgInbox.FromMe = false;
           }
        }
        else{
          msgInbox.FromMe = false;
        }
      }
      return msgInbox;
    }

    /// <summary>
    /// Downloads the whole file into memory and re-encodes it as base64. The upload name is
    /// fileName, then a dot, then the extension that MimeTypesMap maps the type to. The url
    /// returned by the upload helper is returned as it is.
    /// </summary>
    private static async Task<string> DownloadMediaToObsalin(string url,string mimeType, string fileName = "")
    {
      using (HttpClient client = new HttpClient())
      {
        byte[] fileBytes = await client.GetByteArrayAsync(url);
        string base64 = Convert.ToBase64String(fileBytes);
        fileName = fileName+"."+HeyRed.Mime.MimeTypesMap.GetExtension(mimeType);
        
        return await new ApiHelper().Base64ToMyObsalinFileAsync("Inbox/UploadFile/ConvertBase64ToFile", mimeType, base64, fileName, true);
      }
    }

    /// <summary>
    /// Throws FormatException when the input is not valid base64.
    /// </summary>
    private static byte[] Base64ToBinary(string base64String)
    {
      return Convert.FromBase64String(base64String);
    }

    private static string BinaryToBase64(byte[] binaryData)
    {
      return Convert.ToBase64String(binaryData);
    }
    /// <summary>
    /// Walks up from initialPath to the nearest ancestor with exactly that name, itself included.
    /// Example: "/app/bin/Debug" with "app" gives "/app/" with a trailing separator. Passing the
    /// root returns null.
    /// </summary>
    private static string? GetDirectoryPath(string initialPath, string targetDirectoryName)
    {
        DirectoryInfo currentDir = new DirectoryInfo(initialPath);

        while (currentDir != null && currentDir.Name != targetDirectoryName)
        {
            currentDir = currentDir.Parent;
        }

        if (currentDir != null && currentDir.Name == targetDirectoryName)
        {
            return currentDir.FullName + Path.DirectorySeparatorChar;
        }

        return null; // Return null if the target directory is not found
    }

    /// <summary>
    /// Waits for the given delay, then sends the encoded message on the MQTT WebSocket.
    /// </summary>
    public static async Task SendBaseMessage(BaseMessage message, TimeSpan? delay = null)
    {
      if (delay != null)
      {
        await Task.Delay(delay.Value);
      }
      // The encoding is chosen by PrepareBinaryMessage from the message type and topic.
      MqttClient.Send(PrepareBinaryMessage(message));
    }
    /// <summary>
    /// Concatenates a 13-digit millisecond timestamp and a 7-digit random number into 20 digits,
    /// which is too many for a long. Dropping the first digit leaves 19. Example: 1700000000000
    /// with 1234567 gives 7000000000001234567, which is below long.MaxValue.
    /// </summary>
    private static long GenerateEpochId()
    {
      var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

      var random = new Random();
      var binId = random.Next(1000000, 9999999);

      var epochIdString = $"{timestamp}{binId}";
      var epochId = long.Parse(epochIdString.Substring(1));

      return epochId;
    }
    /// <summary>
    /// Each code is cast to char, which keeps its low 16 bits. Example: [72, 105] gives "Hi".
    /// </summary>
    private static string CharArrayToString(long[] charCodeArray)
    {
      List<char> charList = new List<char>();

      foreach (long charCode in charCodeArray)
      {
        charList.Add((char)charCode);
      }

      string result = new string(charList.ToArray());
      return result;
    }
    /// <summary>
    /// A Ping message type is checked before any topic. Foreground and pubsub topics use
    /// EncodeForeground, and the ls topics use Encode. "mqttwsclient" builds a connect packet whose
    /// options are parsed from the payload string. Any other topic returns null.
    /// </summary>
    private static byte[] PrepareBinaryMessage(BaseMessage msg)
    {
      var mqttMessage = new MqttMessage(msg);
      
      if (msg.MessageType == MessageType.Ping)
      {
        return mqttMessage.EncodePing();
      }
      else if (msg.Topic == "/ls_foreground_state" || msg.Topic == "/pubsub")
      {
        return mqttMessage.EncodeForeground();
      }
      else if (msg.Topic == "/ls_app_settings" || msg.Topic == "/ls_req" || msg.Topic == "/ls_resp")
      {
        return mqttMessage.Encode();
      }
      else if (msg.Topic == "mqttwsclient")
      {
        ConnectOptions connectOptions = new ConnectOptions(msg.Payload.String());

        var conn = new MqttConnectionMessage(MessageType.Connect, "mqttwsclient", connectOptions);

        return conn.Encode();
      }


      return null;
    }
  }
}
