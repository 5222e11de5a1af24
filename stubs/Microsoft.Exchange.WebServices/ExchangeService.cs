// Stand-in for Microsoft.Exchange.WebServices.Data (the EWS Managed API, not served) and for the Office 365
// server behind it. ExchangeService keeps its mailboxes in memory: the default one and one per address
// named in a FolderId, each with its well-known folders (MsgFolderRoot holding Inbox, Contacts, Calendar
// and Tasks). Folders and items saved through it are stored and found again; nothing leaves the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName { MsgFolderRoot, Inbox, Contacts, Calendar, Tasks }

    public enum OffsetBasePoint { Beginning }

    public class ExchangeService
    {
        readonly Dictionary<string, Dictionary<WellKnownFolderName, Folder>> mailboxes = new Dictionary<string, Dictionary<WellKnownFolderName, Folder>>();
        readonly Dictionary<string, Folder> folders = new Dictionary<string, Folder>();

        internal Folder Resolve(FolderId id)
        {
            if (id.UniqueId != null)
            {
                if (folders.TryGetValue(id.UniqueId, out Folder found))
                    return found;
                // An EWS server reports an unknown folder id as a ServiceResponseException with
                // the error code ErrorFolderNotFound. This stub throws InvalidOperationException
                // with the same message.
                throw new InvalidOperationException("The specified folder could not be found in the store.");
            }
            string key = (id.Mailbox ?? "").ToLowerInvariant();
            if (!mailboxes.TryGetValue(key, out Dictionary<WellKnownFolderName, Folder> wellKnown))
            {
                var root = new Folder(this) { DisplayName = "Top of Information Store", FolderClass = "IPF.Note" };
                Register(root);
                wellKnown = new Dictionary<WellKnownFolderName, Folder> { [WellKnownFolderName.MsgFolderRoot] = root };
                wellKnown[WellKnownFolderName.Inbox] = AddChild(root, "Inbox", "IPF.Note");
                wellKnown[WellKnownFolderName.Contacts] = AddChild(root, "Contacts", "IPF.Contact");
                wellKnown[WellKnownFolderName.Calendar] = AddChild(root, "Calendar", "IPF.Appointment");
                wellKnown[WellKnownFolderName.Tasks] = AddChild(root, "Tasks", "IPF.Task");
                mailboxes[key] = wellKnown;
            }
            return wellKnown[id.FolderName.Value];
        }

        Folder AddChild(Folder parent, string name, string folderClass)
        {
            var folder = new Folder(this) { DisplayName = name, FolderClass = folderClass };
            folder.Save(parent.Id);
            return folder;
        }

        internal void Register(Folder folder)
        {
            folder.Id = new FolderId(Guid.NewGuid().ToString("N"));
            folders[folder.Id.UniqueId] = folder;
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return new FindFoldersResults(Resolve(parentFolderId).Children.Take(view.PageSize).ToList());
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            List<Item> items = Resolve(parentFolderId).Items;
            var page = items.Skip(view.Offset).Take(view.PageSize).ToList();
            return new FindItemsResults<Item>(page, view.Offset + page.Count < items.Count);
        }
    }

    public class FolderId
    {
        internal FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public FolderId(WellKnownFolderName folderName) : this(folderName, null)
        {
        }

        public FolderId(WellKnownFolderName folderName, string mailbox)
        {
            FolderName = folderName;
            Mailbox = mailbox;
        }

        public string UniqueId { get; }
        public WellKnownFolderName? FolderName { get; }
        public string Mailbox { get; }
    }

    public class Folder
    {
        internal readonly ExchangeService Service;
        internal readonly List<Folder> Children = new List<Folder>();
        internal readonly List<Item> Items = new List<Item>();

        public Folder(ExchangeService service)
        {
            Service = service;
        }

        public FolderId Id { get; internal set; }
        public string DisplayName { get; set; }
        public string FolderClass { get; set; }

        /// <summary>
        /// Exchange refuses a second folder with the same display name under one parent. This stub
        /// registers it beside the first under a new id.
        /// </summary>
        public void Save(FolderId parentFolderId)
        {
            Folder parent = Service.Resolve(parentFolderId);
            Service.Register(this);
            parent.Children.Add(this);
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return service.Resolve(new FolderId(name));
        }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return service.Resolve(id);
        }
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        readonly List<Folder> folders;

        internal FindFoldersResults(List<Folder> folders)
        {
            this.folders = folders;
        }

        public IEnumerator<Folder> GetEnumerator() => folders.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PropertySet
    {
        public static readonly PropertySet FirstClassProperties = new PropertySet();
    }

    public class ItemView
    {
        /// <summary>
        /// The offsetBasePoint argument is ignored. Since Beginning is the only value here, Offset
        /// counts from the start as it does in EWS.
        /// </summary>
        public ItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
    }

    public class FindItemsResults<T>
    {
        internal FindItemsResults(List<T> items, bool moreAvailable)
        {
            Items = items;
            MoreAvailable = moreAvailable;
        }

        public List<T> Items { get; }
        public bool MoreAvailable { get; }
    }
}
