// Stand-in for Aspose.Email.Mapi (part of the Aspose.Email package, which is served only under a paid
// licence). Holds the message, recipient, attachment and item classes that meltaVia and miritia use.
// A message is kept as the <message> element of the mailbox outline that PersonalStorage reads (see
// PersonalStorage.cs); SaveOptions.DefaultMsg writes that element to a file and FromFile reads it back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// Here the values are 0, 1 and 2, the indexes of RecipientTags that FromXml casts from and
    /// ToXml indexes with. MAPI itself numbers To, Cc and Bcc recipients 1, 2 and 3.
    /// </summary>
    public enum MapiRecipientType { MAPI_TO, MAPI_CC, MAPI_BCC }

    public class MapiRecipient
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public MapiRecipientType RecipientType { get; set; }
    }

    public class MapiAttachment
    {
        public string FileName { get; set; }
        public byte[] BinaryData { get; set; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, BinaryData ?? new byte[0]);
        }
    }

    /// <summary>What every item (mail, contact, appointment, task, note) has.</summary>
    public class MapiMessageItemBase
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyHtml { get; set; }
        public List<MapiAttachment> Attachments { get; } = new List<MapiAttachment>();
    }

    public class MapiMessage : MapiMessageItemBase
    {
        static readonly string[] RecipientTags = { "to", "cc", "bcc" };

        public string MessageClass { get; set; } = "IPM.Note";
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public DateTime DeliveryTime { get; set; }
        public List<MapiRecipient> Recipients { get; } = new List<MapiRecipient>();
        /// <summary>The item fields of a contact, appointment, task or note, by member path ("NameInfo.GivenName").</summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Aspose.Email's MapiMessage.FromFile reads a binary Outlook MSG file. This stub loads
        /// only the XML message element, so a real MSG file fails in XElement.Load.
        /// </summary>
        public static MapiMessage FromFile(string path)
        {
            return FromXml(XElement.Load(path));
        }

        internal static MapiMessage FromXml(XElement e)
        {
            var message = new MapiMessage
            {
                MessageClass = (string)e.Attribute("class") ?? "IPM.Note",
                Subject = (string)e.Attribute("subject"),
                SenderName = (string)e.Attribute("from"),
                SenderEmailAddress = (string)e.Attribute("fromAddress"),
                Body = (string)e.Element("body"),
                BodyHtml = (string)e.Element("html")
            };
            string date = (string)e.Attribute("date");
            if (date != null)
                message.DeliveryTime = DateTime.Parse(date, CultureInfo.InvariantCulture);
            foreach (XElement r in e.Elements().Where(x => RecipientTags.Contains(x.Name.LocalName)))
                message.Recipients.Add(new MapiRecipient
                {
                    DisplayName = (string)r.Attribute("name"),
                    EmailAddress = (string)r.Attribute("address"),
                    RecipientType = (MapiRecipientType)Array.IndexOf(RecipientTags, r.Name.LocalName)
                });
            foreach (XElement a in e.Elements("attachment"))
                message.Attachments.Add(new MapiAttachment { FileName = (string)a.Attribute("name"), BinaryData = Convert.FromBase64String(a.Value.Trim()) });
            foreach (XElement p in e.Elements("prop"))
                message.Properties[(string)p.Attribute("name")] = p.Value;
            return message;
        }

        internal XElement ToXml()
        {
            var e = new XElement("message", new XAttribute("class", MessageClass ?? ""),
                new XAttribute("date", DeliveryTime.ToString("s", CultureInfo.InvariantCulture)));
            if (Subject != null) e.Add(new XAttribute("subject", Subject));
            if (SenderName != null) e.Add(new XAttribute("from", SenderName));
            if (SenderEmailAddress != null) e.Add(new XAttribute("fromAddress", SenderEmailAddress));
            foreach (MapiRecipient r in Recipients)
                e.Add(new XElement(RecipientTags[(int)r.RecipientType], new XAttribute("name", r.DisplayName ?? ""), new XAttribute("address", r.EmailAddress ?? "")));
            if (Body != null) e.Add(new XElement("body", Body));
            if (BodyHtml != null) e.Add(new XElement("html", BodyHtml));
            foreach (MapiAttachment a in Attachments)
                e.Add(new XElement("attachment", new XAttribute("name", a.FileName ?? ""), Convert.ToBase64String(a.BinaryData ?? new byte[0])));
            foreach (var p in Properties)
                e.Add(new XElement("prop", new XAttribute("name", p.Key), p.Value));
            return e;
        }

        /// <summary>
        /// With DefaultMsg this gives an XML file rather than the binary Outlook MSG format that
        /// Aspose.Email writes.
        /// </summary>
        public void Save(string path, SaveOptions options)
        {
            options.Write(this, path);
        }

        /// <summary>The item this message holds, chosen by its message class; a mail gives itself.</summary>
        public MapiMessageItemBase ToMapiMessageItem()
        {
            string cls = (MessageClass ?? "").ToLowerInvariant();
            MapiMessageItemBase item;
            if (cls.StartsWith("ipm.contact"))
                item = new MapiContact();
            else if (cls.StartsWith("ipm.appointment") || cls.StartsWith("ipm.schedule.meeting"))
                item = new MapiCalendar();
            else if (cls.StartsWith("ipm.task") || cls.StartsWith("ipm.activity"))
                item = new MapiTask();
            else if (cls.StartsWith("ipm.stickynote"))
                item = new MapiNote();
            else
                return this;
            item.Subject = Subject;
            item.Body = Body;
            item.BodyHtml = BodyHtml;
            item.Attachments.AddRange(Attachments);
            foreach (var p in Properties)
                SetMember(item, p.Key.Split('.'), p.Value);
            return item;
        }

        static void SetMember(object target, string[] path, string value)
        {
            for (int i = 0; i < path.Length - 1; i++)
                target = target.GetType().GetProperty(path[i]).GetValue(target);
            PropertyInfo member = target.GetType().GetProperty(path[path.Length - 1]);
            member.SetValue(target, member.PropertyType == typeof(DateTime)
                ? DateTime.Parse(value, CultureInfo.InvariantCulture) : (object)value);
        }
    }

    public class MapiContactNamePropertySet
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Initials { get; set; }
        public string Nickname { get; set; }
    }

    public class MapiContactProfessionalPropertySet
    {
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string ManagerName { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string Title { get; set; }
        public string Assistant { get; set; }
    }

    public class MapiContactPersonalInfoPropertySet
    {
        public string BusinessHomePage { get; set; }
        public string SpouseName { get; set; }
    }

    public class MapiContactPhysicalAddress
    {
        public string Address { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string PostalCode { get; set; }
        public string StateOrProvince { get; set; }
        public string Street { get; set; }
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddress HomeAddress { get; } = new MapiContactPhysicalAddress();
        public MapiContactPhysicalAddress WorkAddress { get; } = new MapiContactPhysicalAddress();
        public MapiContactPhysicalAddress OtherAddress { get; } = new MapiContactPhysicalAddress();
    }

    public class MapiContactElectronicAddress
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string FaxNumber { get; set; }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress Email2 { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress Email3 { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress HomeFax { get; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress BusinessFax { get; } = new MapiContactElectronicAddress();
    }

    public class MapiContactTelephonePropertySet
    {
        public string AssistantTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string IsdnNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TtyTddPhoneNumber { get; set; }
    }

    public class MapiContact : MapiMessageItemBase
    {
        public MapiContactNamePropertySet NameInfo { get; } = new MapiContactNamePropertySet();
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; } = new MapiContactProfessionalPropertySet();
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; } = new MapiContactPersonalInfoPropertySet();
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; } = new MapiContactPhysicalAddressPropertySet();
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; } = new MapiContactElectronicAddressPropertySet();
        public MapiContactTelephonePropertySet Telephones { get; } = new MapiContactTelephonePropertySet();
    }

    public class MapiCalendar : MapiMessageItemBase
    {
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class MapiTask : MapiMessageItemBase
    {
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
    }

    /// <summary>
    /// Aspose.Email's MapiNote carries note fields such as Color, Height and Width. This stub adds
    /// no member to the base class.
    /// </summary>
    public class MapiNote : MapiMessageItemBase
    {
    }
}
