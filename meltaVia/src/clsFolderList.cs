/*
 * Links one mailbox folder to its tree node and full path, along with a list of header rows and a
 * list of parsed MBOX messages.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;

namespace meltaVia
{
    public class clsFolderList
    {
        public FolderInfo folderInfo { get; set; }
        public TreeNode TreeNode { get; set; }
        public string FullPath { get; set; }
        public List<ExMailHeaderClass> MessageHeaderList { get; set; }
        public List<mrgLogSrv.Mime> MBOXMessageList { get; set; }
    }
}
