// Stand-in for Aspose.Email.Storage.Pst (part of the Aspose.Email package, served only under a paid
// licence). It cannot read the binary PST/OST format: whatever the file's extension, it reads a plain
// XML outline of a mailbox:
//
//   <pst name="Personal Folders">
//     <folder name="Inbox" class="IPF.Note">               (class: the container class; may be absent)
//       <message class="IPM.Note" subject="Hello" from="Ann Lee" fromAddress="ann@example.com"
//                date="2024-03-01T09:30:00">                (date: the delivery time)
//         <to name="Bob" address="bob@example.com"/>       (also <cc .../> and <bcc .../>)
//         <body>plain text</body>  <html>&lt;p&gt;html&lt;/p&gt;</html>
//         <attachment name="notes.txt">Base64 data</attachment>
//         <prop name="NameInfo.GivenName">Ann</prop>        (contact, appointment, task and note fields,
//       </message>                                          by the member path of MapiContact, MapiCalendar,
//       <folder name="Projects" class="IPF.Note">...</folder>  MapiTask or MapiNote)
//     </folder>
//   </pst>
//
// A folder's EntryId is "F" and the indexes of its path; a message's EntryIdString adds "M" and its index:
// the same when the file is opened again, and letters and digits only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public class MessageInfo
    {
        internal XElement Element;
        public string EntryIdString { get; internal set; }
    }

    public class FolderInfo
    {
        readonly XElement element;

        internal FolderInfo(XElement element, string entryId)
        {
            this.element = element;
            EntryId = entryId;
        }

        public string EntryId { get; }
        public string DisplayName => (string)element.Attribute("name") ?? "";
        public string ContainerClass => (string)element.Attribute("class") ?? "";
        public int ContentCount => element.Elements("message").Count();

        public List<FolderInfo> GetSubFolders()
        {
            return element.Elements("folder").Select((e, i) => new FolderInfo(e, EntryId + "x" + i)).ToList();
        }

        /// <param name="includeAssociated">also the hidden (associated) items; an outline has none</param>
        public List<MessageInfo> GetContents(bool includeAssociated)
        {
            return element.Elements("message").Select((e, i) => new MessageInfo { Element = e, EntryIdString = EntryId + "M" + i }).ToList();
        }
    }

    public class PersonalStorage : IDisposable
    {
        PersonalStorage(XElement root)
        {
            RootFolder = new FolderInfo(root, "F");
        }

        public FolderInfo RootFolder { get; }

        public static PersonalStorage FromFile(string path)
        {
            return new PersonalStorage(XDocument.Load(path).Root);
        }

        public FolderInfo GetFolderById(string entryId)
        {
            var pending = new Stack<FolderInfo>();
            pending.Push(RootFolder);
            while (pending.Count > 0)
            {
                FolderInfo folder = pending.Pop();
                if (folder.EntryId == entryId)
                    return folder;
                foreach (FolderInfo sub in folder.GetSubFolders())
                    pending.Push(sub);
            }
            return null;
        }

        public MapiMessage ExtractMessage(MessageInfo info)
        {
            return MapiMessage.FromXml(info.Element);
        }

        public void Dispose()
        {
        }
    }
}
