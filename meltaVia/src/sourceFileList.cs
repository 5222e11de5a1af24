/*
 * Ties an opened source file's path to its folder entries and its root tree node.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace meltaVia
{
    public class sourceFileList
    {
        public string FilePath { get; set; }
        public List<clsFolderList> FolderList { get; set; }
        public TreeNode RootNode { get; set; }
    }
}
