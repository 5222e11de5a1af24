// Stand-in for the Aspose.Email namespace of the Aspose.Email package (served only under a paid
// licence): MailMessage and its addresses and attachments, SaveOptions and License. EML is read and
// written as real MIME by MimeKit; the HTML format is a plain page of the message body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email
{
    public class MailAddress
    {
        public MailAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string Address { get; }
        public string DisplayName { get; }
    }

    public class MailAddressCollection : List<MailAddress>
    {
    }

    public class Attachment
    {
        internal byte[] Data;
        public string Name { get; internal set; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Data);
        }
    }

    public class MailMessage
    {
        public MailAddress From { get; private set; }
        public DateTime Date { get; private set; }
        public MailAddressCollection To { get; } = new MailAddressCollection();
        public MailAddressCollection CC { get; } = new MailAddressCollection();
        public MailAddressCollection Bcc { get; } = new MailAddressCollection();
        public string Subject { get; private set; }
        public string Body { get; private set; }
        public string HtmlBody { get; private set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();

        /// <summary>Reads an EML (MIME) file.</summary>
        public static MailMessage Load(string path)
        {
            // This stub parses the file as MIME only, whereas Aspose.Email's MailMessage.Load also
            // detects and reads other formats such as MSG.
            MimeMessage mime = MimeMessage.Load(path);
            var message = new MailMessage { Subject = mime.Subject, Date = mime.Date.DateTime, Body = mime.TextBody, HtmlBody = mime.HtmlBody };
            MailboxAddress from = mime.From.Mailboxes.FirstOrDefault();
            message.From = new MailAddress(from?.Address, from?.Name);
            message.To.AddRange(mime.To.Mailboxes.Select(m => new MailAddress(m.Address, m.Name)));
            message.CC.AddRange(mime.Cc.Mailboxes.Select(m => new MailAddress(m.Address, m.Name)));
            message.Bcc.AddRange(mime.Bcc.Mailboxes.Select(m => new MailAddress(m.Address, m.Name)));
            foreach (MimePart part in mime.Attachments.OfType<MimePart>())
            {
                var data = new MemoryStream();
                part.Content.DecodeTo(data);
                message.Attachments.Add(new Attachment { Name = part.FileName, Data = data.ToArray() });
            }
            return message;
        }

        /// <summary>
        /// Only options made by CreateSaveOptions work here. Write throws NotSupportedException for
        /// DefaultEml and DefaultMsg, whereas Aspose.Email's MailMessage can also save as EML and
        /// MSG.
        /// </summary>
        public void Save(string path, SaveOptions options)
        {
            options.Write(HtmlBody, Body, path);
        }
    }

    public enum MailMessageSaveType { HtmlFormat }

    public class SaveOptions
    {
        enum Kind { Eml, Msg, Html }

        readonly Kind kind;

        SaveOptions(Kind kind)
        {
            this.kind = kind;
        }

        public static SaveOptions DefaultEml => new SaveOptions(Kind.Eml);
        public static SaveOptions DefaultMsg => new SaveOptions(Kind.Msg);

        public static SaveOptions CreateSaveOptions(MailMessageSaveType type)
        {
            return new SaveOptions(Kind.Html);
        }

        internal void Write(MapiMessage message, string path)
        {
            if (kind == Kind.Msg)
                message.ToXml().Save(path);
            else if (kind == Kind.Html)
                Write(message.BodyHtml, message.Body, path);
            else
                ToMime(message).WriteTo(path);
        }

        internal void Write(string html, string text, string path)
        {
            if (kind != Kind.Html)
                throw new NotSupportedException("A MailMessage is saved as HTML only.");
            if (string.IsNullOrEmpty(html))
                html = "<html><head><meta charset=\"utf-8\"></head><body><pre>" + WebUtility.HtmlEncode(text ?? "") + "</pre></body></html>";
            File.WriteAllText(path, html, new UTF8Encoding(false));
        }

        static MimeMessage ToMime(MapiMessage message)
        {
            var mime = new MimeMessage();
            if (!string.IsNullOrEmpty(message.SenderEmailAddress))
                mime.From.Add(new MailboxAddress(message.SenderName ?? "", message.SenderEmailAddress));
            foreach (MapiRecipient r in message.Recipients)
            {
                InternetAddressList list = r.RecipientType == MapiRecipientType.MAPI_TO ? mime.To : r.RecipientType == MapiRecipientType.MAPI_CC ? mime.Cc : mime.Bcc;
                list.Add(new MailboxAddress(r.DisplayName ?? "", r.EmailAddress ?? ""));
            }
            mime.Subject = message.Subject ?? "";
            if (message.DeliveryTime != default(DateTime))
                mime.Date = message.DeliveryTime;
            var body = new BodyBuilder { TextBody = message.Body, HtmlBody = message.BodyHtml };
            foreach (MapiAttachment a in message.Attachments)
                body.Attachments.Add(a.FileName, a.BinaryData ?? new byte[0]);
            mime.Body = body.ToMessageBody();
            return mime;
        }
    }

    /// <summary>Refuses every licence: the program runs unlicensed.</summary>
    public class License
    {
        /// <summary>
        /// Aspose.Email's License.SetLicense applies the licence read from the stream. This stub
        /// reads nothing from the stream and throws on every call.
        /// </summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("No licence is accepted: Aspose.Email runs unlicensed here.");
        }
    }
}
