// Stand-in for the item classes of Microsoft.Exchange.WebServices.Data (the EWS Managed API, not served).
// Item.Save stores the item in the in-memory folder; an item with MIME content takes its subject, body and
// sender from that content through MimeKit, and the delivery time from its extended property, as the
// server does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType { HTML, Text }

    public enum MapiPropertyType { Integer, SystemTime }

    public enum PhysicalAddressKey { Business, Home, Other }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum PhoneNumberKey { AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone, HomePhone2, Isdn, MobilePhone, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone }

    public class MessageBody
    {
        public MessageBody()
        {
        }

        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; set; }
        public string Text { get; set; }

        public static implicit operator MessageBody(string text)
        {
            return new MessageBody(BodyType.Text, text);
        }
    }

    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; }
        public byte[] Content { get; }
    }

    public class ExtendedPropertyDefinition
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        public int Tag { get; }
        public MapiPropertyType MapiType { get; }
    }

    public class FileAttachment
    {
        public string Name { get; internal set; }
        public byte[] Content { get; internal set; }
    }

    public class AttachmentCollection : List<FileAttachment>
    {
        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            var attachment = new FileAttachment { Name = name, Content = content };
            Add(attachment);
            return attachment;
        }
    }

    public class EmailAddress
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }
    }

    public class Item
    {
        const int DeliveryTimeTag = 0xE06;

        protected readonly ExchangeService Service;
        readonly Dictionary<int, object> extendedProperties = new Dictionary<int, object>();

        public Item(ExchangeService service)
        {
            Service = service;
        }

        public string Subject { get; set; }
        public string ItemClass { get; set; }
        public MessageBody Body { get; set; }
        public MimeContent MimeContent { get; set; }
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();
        public DateTime DateTimeReceived { get; private set; }

        public void SetExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            extendedProperties[definition.Tag] = value;
        }

        public void Save(FolderId parentFolderId)
        {
            Folder folder = Service.Resolve(parentFolderId);
            // Exchange also turns the MIME content's attachments and recipients into the item's
            // own. This stub takes only the subject, body and sender, so Attachments lists only
            // what AddFileAttachment added.
            if (MimeContent != null)
            {
                MimeMessage mime = MimeMessage.Load(new MemoryStream(MimeContent.Content));
                Subject = mime.Subject;
                Body = mime.HtmlBody != null ? new MessageBody(BodyType.HTML, mime.HtmlBody) : new MessageBody(BodyType.Text, mime.TextBody);
                TakeSender(mime.From.Mailboxes.FirstOrDefault());
            }
            DateTimeReceived = extendedProperties.TryGetValue(DeliveryTimeTag, out object received) ? (DateTime)received : DateTime.Now;
            folder.Items.Add(this);
        }

        internal virtual void TakeSender(MailboxAddress sender)
        {
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service)
        {
            ItemClass = "IPM.Note";
        }

        public EmailAddress From { get; set; }

        internal override void TakeSender(MailboxAddress sender)
        {
            if (sender != null)
                From = new EmailAddress { Name = sender.Name, Address = sender.Address };
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service)
        {
            ItemClass = "IPM.Contact";
        }

        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Initials { get; set; }
        public string NickName { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public string Manager { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string JobTitle { get; set; }
        public string AssistantName { get; set; }
        public string BusinessHomePage { get; set; }
        public string SpouseName { get; set; }
        public Dictionary<PhysicalAddressKey, PhysicalAddressEntry> PhysicalAddresses { get; } = new Dictionary<PhysicalAddressKey, PhysicalAddressEntry>();
        public Dictionary<EmailAddressKey, EmailAddress> EmailAddresses { get; } = new Dictionary<EmailAddressKey, EmailAddress>();
        public Dictionary<PhoneNumberKey, string> PhoneNumbers { get; } = new Dictionary<PhoneNumberKey, string>();
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service)
        {
            ItemClass = "IPM.Appointment";
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Location { get; set; }
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service)
        {
            ItemClass = "IPM.Task";
        }

        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
    }
}
