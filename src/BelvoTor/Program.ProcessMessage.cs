/*
 * Routes one queued outgoing message by its Source: campaign messages go to the outbox, Botpress
 * Cloud replies are turned into text or media sends, and any other source is sent directly as text
 * and attachments. The method first builds shared lists (body, recipient, attachment files and
 * their display names) from the message, and every branch reads from them. Messages that are
 * queued or sent are also recorded in ChatM.ListPsnRbtWa with the recipient, sender, agent and
 * message id. Progress is kept in a step counter so that a caught exception is logged with the
 * last stage reached.
 */
using Serilog;
using System.Reactive.Linq;
using ChatManagerShared;
using Websocket.Client;

namespace BelvoTor
{
    public partial class Program
    {
        /// <summary>
        /// Declared async void, so the caller cannot await it or see failures. Every exception,
        /// including those thrown after an await, lands in the catch below and is only logged.
        /// </summary>
        static async void ProcessMessage(RabbitMsg msg)
        {
            // Marks how far processing got, for the error log. For example, a malformed Attachment
            // JSON fails while step is 7, and the log reads "ProcessMessage step 7: ...".
            var step = 0;
            List<string> BodyMessage;
            List<IdNama> Contacts;
            List<ObsalinFile> files;
            string locationUrl = "";
            List<string> FileNames;
            try
            {
                step = 1;
                step = 2;
                var data = msg;
                var detail = data.Detail;
                step = 3;
                #region Ketentuan
                // Kalau Source nya Campaign
                // Pengiriman Pesan berasal dari element Campaign Obsalin

                // Kalau Source nya BotPressCloud
                // Pengiriman Pesan berasal dari element BotPress Cloud

                #endregion
                #region declare_body,contact,file
                step = 5;
                // The single-item body and contact lists match the list-shaped arguments that
                // Outbox.AddMessage takes in the Campaign branch.
                BodyMessage = new List<string>() { detail.Body };
                Contacts = new List<IdNama>() { new IdNama(data.ToId, data.ToName) };
                files = new List<ObsalinFile>();
                step = 6;
                FileNames = new List<string>();
                // Attachment holds a JSON array of uploaded files. A null or empty value leaves
                // files and FileNames empty, which skips every attachment step further down.
                if (!string.IsNullOrEmpty(data.Data.Attachment))
                {
                    step = 7;
                    var UpFile = Newtonsoft.Json.JsonConvert.DeserializeObject<UploadFile[]>(data.Data.Attachment);
                    foreach (var item in UpFile)
                    {
                        // Each upload becomes a URL under the configured base URL's "file/" path.
                        // When the original name is null or empty, the fixed marker string is
                        // stored as the name instead, and later steps test for that marker.
                        files.Add(new ObsalinFile()
                        {
                            Filename = ChatM.Cfg.BaseUrl + "file/" + item.Filename,
                            Caption = "",
                            Name = item.OriginalName is not null && item.OriginalName != "" ? item.OriginalName : "[-|<=WhatsApp=>|-]",
                        });
                        // Keeps the same name, or the same marker, in order, so that FileNames
                        // lines up one to one with files.
                        FileNames.Add(item.OriginalName is not null && item.OriginalName != "" ? item.OriginalName : "[-|<=WhatsApp=>|-]");
                    }
                }
                step = 8;
                #endregion
                // Source picks the route. It must match "Campaign" or "BotpressCloud" exactly, and
                // any other value, including "OutboxCRM", goes to the default branch.
                switch (data.Source)
                {
                    case "Campaign":
                        if (data.Cmd == "Stop")
                        {
                            // A Stop command removes the campaign's queued message from the outbox
                            // by Data.Id and records nothing.
                            Outbox.DeleteMessage(data.Data.Id);
                        }
                        else if (data.Cmd == "Start")
                        {
                            // toggle play - pause Campaign -> Obsalin
                        }
                        else
                        {
                            // Any command other than Stop or Start queues the body, recipient and
                            // files in the outbox under the campaign id and detail id, and does
                            // not send anything directly.
                            Outbox.AddMessage(Contacts, BodyMessage, files, false, data.Data.Id, detail.Id, detail.ProcessBy);
                            // One record is added for the text body. A null Note is stored as the
                            // agent id "0".
                            ChatM.ListPsnRbtWa.Add(new ListRabbit()
                            {
                                IdTo = data.ToId,
                                IdFrom = data.Detail.ProcessBy.ToString(),
                                IdAgent = data.Detail.Note == null ? "0" : data.Detail.Note,
                                IdPesan = data.Data.Id,
                                Pesan = detail.Body,
                                dariCRM = data.Source == "OutboxCRM",
                                ExtraJson = detail.ExtraJson
                            });
                            if (FileNames.Count() > 0)
                            {

                                // Each attachment name adds one more record under the same message
                                // id. So a body with two attachments yields three records.
                                foreach (var item in FileNames)
                                {
                                    ChatM.ListPsnRbtWa.Add(new ListRabbit()
                                    {
                                        IdTo = data.ToId,
                                        IdFrom = data.Detail.ProcessBy.ToString(),
                                        IdAgent = data.Detail.Note == null ? "0" : data.Detail.Note,
                                        IdPesan = data.Data.Id,
                                        Pesan = item,
                                        dariCRM = data.Source == "OutboxCRM",
                                        ExtraJson = detail.ExtraJson,
                                    });
                                }
                            }
                        }
                        break;
                    case "BotpressCloud":
                        // Data.Body carries the Botpress Cloud webhook JSON. If it deserializes to
                        // null or has no payload, nothing is sent or logged.
                        var baseData = Newtonsoft.Json.JsonConvert.DeserializeObject<ChatM.BotCloudWebhook>(data.Data.Body);
                        if (baseData is not null)
                        {
                            if (baseData.payload is not null)
                            {
                                // Text-like replies (carousel, location, choice, dropdown, text)
                                // are prefixed with the bot name. Media replies are sent as bare
                                // URLs without it.
                                var botname = Account.BotName;
                                switch (baseData.type)
                                {
                                    case "image":
                                        // Images and cards both send payload.imageUrl with type
                                        // "image". A missing URL sends nothing.
                                        if (baseData.payload.imageUrl != null)
                                            await sendMessage(detail.ProcessBy.ToString(), baseData.payload.imageUrl.ToString(), data.ToId, "", "image", campaignId: data.Data.Id);
                                        break;
                                    case "audio":
                                        if (baseData.payload.audioUrl != null)
                                        {
                                            // The audio type is whatever follows the last dot of
                                            // the URL. For example, ".../voice.ogg" is sent with
                                            // type "ogg", and a URL with no dot passes the whole
                                            // URL as the type.
                                            string AudioUrl = baseData.payload.audioUrl.ToString();
                                            var GetFileExt = AudioUrl.Split('.');
                                            var FileExt = GetFileExt[GetFileExt.Length - 1];
                                            await sendMessage(detail.ProcessBy.ToString(), baseData.payload.audioUrl.ToString(), data.ToId, "", FileExt, campaignId: data.Data.Id);
                                        }
                                        break;
                                    case "video":
                                        if (baseData.payload.videoUrl != null)
                                            await sendMessage(detail.ProcessBy.ToString(), baseData.payload.videoUrl.ToString(), data.ToId, "", "video", campaignId: data.Data.Id);
                                        break;
                                    case "file":
                                        if (baseData.payload.fileUrl != null && baseData.payload.title != null)
                                        {
                                            // The title supplies both the type and the display
                                            // name. For example, "report.pdf" gives type "pdf" and
                                            // name "report", because the title is cut at the first
                                            // ".pdf".
                                            string FileTitle = baseData.payload.title.ToString();
                                            var GetFileExt = FileTitle.Split('.');
                                            var FileExt = GetFileExt[GetFileExt.Length - 1];
                                            await sendMessage(detail.ProcessBy.ToString(), baseData.payload.fileUrl.ToString(), data.ToId, "", FileExt, FileTitle.Split("." + FileExt)[0], campaignId: data.Data.Id);
                                        }
                                        break;
                                    case "carousel":
                                        if (baseData.payload.items != null)
                                        {
                                            var WhatsAppCarousel = "";
                                            var flowCarousel = "";
                                            foreach (var item in baseData.payload.items)
                                            {
                                                // Each carousel item becomes a dash line with its
                                                // title, then its subtitle and image URL on their
                                                // own lines, ending in a newline.
                                                flowCarousel = "- " + item.title.ToString() + "\n" + item.subtitle.ToString() + "\n" + item.imageUrl.ToString() + "\n";
                                                // Items after the first are joined with an extra
                                                // newline, so consecutive items are separated by a
                                                // blank line. An empty items list sends nothing.
                                                WhatsAppCarousel += WhatsAppCarousel == "" ? flowCarousel : "\n" + flowCarousel;
                                            }
                                            if (WhatsAppCarousel != "")
                                                await sendMessage(detail.ProcessBy.ToString(), botname + ": \n" + WhatsAppCarousel, data.ToId, "", "text", null, data.Data.Id, 0, "");
                                        }
                                        break;
                                    case "card":
                                        if (baseData.payload.imageUrl != null)
                                            await sendMessage(detail.ProcessBy.ToString(), baseData.payload.imageUrl.ToString(), data.ToId, "", "image", campaignId: data.Data.Id);
                                        break;
                                    case "location":
                                        // The address must be present, but only the latitude and
                                        // longitude go into the maps link, which is sent as text
                                        // after the bot name.
                                        if (baseData.payload.address != null && baseData.payload.latitude != null && baseData.payload.longitude != null)
                                        {
                                            string LocationMaps = $"https://maps.google.com/maps?q={baseData.payload.latitude.ToString()},{baseData.payload.longitude.ToString()}&z=20";
                                            await sendMessage(detail.ProcessBy.ToString(), botname + ": " + LocationMaps, data.ToId, "", "text", null, data.Data.Id, 0, "");
                                        }
                                        break;
                                    case "choice":
                                        var WhatsAppflow = "";
                                        var flow = "";
                                        if (baseData.payload.options is not null)
                                        {
                                            WhatsAppflow = "";
                                            // Each option becomes a dash line with its label,
                                            // followed by an indented line that shows the value to
                                            // type. For example, label "Yes" with value "y" gives
                                            // "- Yes" and then "    ketik \"y\"". Options are
                                            // joined by newlines under the payload text.
                                            foreach (var item in baseData.payload.options)
                                            {
                                                var labelLine = "- " + item.label.ToString() + "\n";
                                                var valueLine = $"    ketik \"{item.value.ToString()}\"";
                                                flow = labelLine + valueLine;
                                                WhatsAppflow += WhatsAppflow == "" ? flow : "\n" + flow;
                                            }
                                            if (WhatsAppflow != "")
                                                await sendMessage(detail.ProcessBy.ToString(), botname + ": " + baseData.payload.text.ToString() + "\n" + WhatsAppflow, data.ToId, "", "text", campaignId: data.Data.Id);
                                        }
                                        break;
                                    case "dropdown":
                                        var WhatsAppflowDropdown = "";
                                        var flowDropdown = "";
                                        if (baseData.payload.options is not null)
                                        {
                                            WhatsAppflowDropdown = "";
                                            // Dropdowns are rendered exactly like choices, as a
                                            // typed-reply list, because the message goes out as
                                            // plain text.
                                            foreach (var item in baseData.payload.options)
                                            {
                                                var labelLine = "- " + item.label.ToString() + "\n";
                                                var valueLine = $"    ketik \"{item.value.ToString()}\"";
                                                flowDropdown = labelLine + valueLine;
                                                WhatsAppflowDropdown += WhatsAppflowDropdown == "" ? flowDropdown : "\n" + flowDropdown;
                                            }
                                            if (WhatsAppflowDropdown != "")
                                                await sendMessage(detail.ProcessBy.ToString(), botname + ": " + baseData.payload.text.ToString() + "\n" + WhatsAppflowDropdown, data.ToId, "", "text", campaignId: data.Data.Id);
                                        }
                                        break;
                                    case "text":
                                        // Plain text goes out as "botname: text" under the
                                        // campaign id.
                                        if (baseData.payload.text != null)
                                        {
                                            await sendMessage(detail.ProcessBy.ToString(), botname + ": " + baseData.payload.text.ToString(), data.ToId, "", "text", campaignId: data.Data.Id);
                                        }
                                        break;
                                    default:
                                        // Any other payload type is only logged as a warning, and
                                        // nothing is sent.
                                        Log.Warning("ProcessMessage -> BotpressCloud -> " + baseData.type + " not found in case");
                                        break;
                                }
                            }
                        }
                        break;
                    default:
                        // If the body contains the marker string, it is treated as a location. The
                        // text before the marker and the text after it fill the two coordinates of
                        // the maps query, and the resulting link replaces the body in both the
                        // record and the sent text.
                        if (detail.Body.Contains("[-{=||=}-]"))
                        {
                            var locationArray = detail.Body.Split("[-{=||=}-]");
                            if (locationArray.Length > 0)
                            {
                                locationUrl = string.Format("https://maps.google.com/maps?q={0},{1}&z=21", locationArray[0], locationArray[1]);
                            }
                        }
                        // An empty body records no text entry. For a location, the agent id gets
                        // the marker appended so that the record can be recognized as a location.
                        if (detail.Body != "")
                            ChatM.ListPsnRbtWa.Add(new ListRabbit()
                            {
                                IdTo = data.ToId,
                                IdFrom = data.Detail.ProcessBy.ToString(),
                                IdAgent = data.Detail.Note == null ? "0" : locationUrl != "" ? data.Detail.Note + "[-{=||=}-]" : data.Detail.Note,
                                IdPesan = data.Data.Id,
                                Pesan = detail.Body == "" ? FileNames.FirstOrDefault() : locationUrl != "" ? locationUrl : detail.Body,
                                dariCRM = data.Source == "OutboxCRM",
                                ExtraJson = detail.ExtraJson,
                            });
                        // Drops the first attachment name from FileNames.
                        if (FileNames.Count > 0)
                            FileNames.Remove(FileNames.FirstOrDefault());
                        // The text goes out before any attachment, using the location link when
                        // one was built. Data.Name is passed along as the final argument.
                        if (detail.Body != "")
                        {
                            // process send text
                            await sendMessage(detail.ProcessBy.ToString(), locationUrl != "" ? locationUrl : detail.Body, data.ToId, "", "text", null, data.Data.Id ,0,data.Data.Name);
                        }
                        // The body is cleared once the text has been handled, so the attachment
                        // block below depends only on whether any files exist.
                        detail.Body = "";
                        if (files.Count() > 0 && detail.Body == "")
                        {
                            // One record with the text "file" stands for all attachments, however
                            // many there are.
                            ChatM.ListPsnRbtWa.Add(new ListRabbit()
                            {
                                IdTo = data.ToId,
                                IdFrom = data.Detail.ProcessBy.ToString(),
                                IdAgent = data.Detail.Note == null ? "0" : data.Detail.Note,
                                IdPesan = data.Data.Id,
                                Pesan = "file",
                                dariCRM = data.Source == "OutboxCRM",
                                ExtraJson = detail.ExtraJson,
                            });
                            // send attachment only (image/video/file)
                            step = 13;
                            foreach (var item in files)
                            {
                                // The type comes from the last dot segment of the file URL. The
                                // comparisons are case-sensitive, so "photo.JPG" misses the image
                                // branch and is sent with type "JPG".
                                var FileNameParts = item.Filename.Split('.');
                                if (FileNameParts.Length > 0)
                                {
                                    var ext = FileNameParts[FileNameParts.Length - 1];
                                    // Only the extensions png, jpg and jpeg are sent as images,
                                    // and these are sent without a display name.
                                    if (ext == "png" || ext == "jpg" || ext == "jpeg")
                                    {
                                        await sendMessage(detail.ProcessBy.ToString(), item.Filename, data.ToId, item.Caption, "image",null,data.Data.Id,0,data.Data.Name);
                                    }
                                    else if (ext == "mp4")
                                    {
                                        // The display name is the original name cut at ".mp4",
                                        // e.g. "clip.mp4" gives "clip"; without an original name,
                                        // it is the file URL up to ".mp4".
                                        await sendMessage(detail.ProcessBy.ToString(), item.Filename, data.ToId, item.Caption, "video", (item.Name == "[-|<=WhatsApp=>|-]" ? item.Filename : item.Name).Split("." + ext)[0],data.Data.Id,0,data.Data.Name);
                                    }
                                    else if (item.Name == "[-|<=WhatsApp=>|-]")
                                    {
                                        // Without an original name, the display name is the file
                                        // URL up to ".ext". For example, ".../file/abc.pdf" gives
                                        // ".../file/abc".
                                        await sendMessage(detail.ProcessBy.ToString(), item.Filename, data.ToId, item.Caption, ext, item.Filename.Split("." + ext)[0],data.Data.Id,0,data.Data.Name);
                                    }
                                    else
                                    {
                                        // Files that have an original name keep it unchanged as
                                        // the display name, extension included.
                                        await sendMessage(detail.ProcessBy.ToString(), item.Filename, data.ToId, item.Caption, ext, item.Name, data.Data.Id,0,data.Data.Name);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the step number and the exception message are logged. The stack trace is
                // not included, and the message is not retried or requeued here.
                Log.Error($"ProcessMessage step {step}: {ex.Message}");
            }

        }
    }
}
