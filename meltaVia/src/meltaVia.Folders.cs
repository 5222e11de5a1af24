/*
 * Builds and drives the folder trees of a PST/OST viewer form using Aspose.Email.
 * StartOSTPSTScaningProcess opens one storage file, adds a root node for it and walks its folders
 * recursively through GetSubFolderData. Each folder is recorded with its tree node and FullPath in
 * FolderList, and that list is then stored on the sourceFileList entry. Selecting a node in any of
 * the seven tree views funnels into TreeMessagePreview, which finds the recorded folder whose
 * FullPath equals the node's path, shows a progress dialog and queues LoadSelectFolderData on the
 * thread pool to extract that folder's items. Worker threads touch controls only through Invoke,
 * and the shared fields callback, currentFolderInfo, FolderList and filename carry state between
 * these steps. Helpers map folder names and classes to icon indices and message types, strip RTF,
 * empty a temp directory and remove characters from file names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;

namespace meltaVia
{
    public partial class meltaVia : Form
    {
        /// <summary>
        /// Resolves a selected tree node to its recorded folder and starts loading that folder's
        /// items. The lookup compares each clsFolderList.FullPath with node.FullPath exactly, so
        /// the node text must still be what the scan recorded, including any "(count)" suffix. When
        /// nothing matches, the list view is left as it was. Exceptions from the lookup are
        /// swallowed; any later exception is shown in a message box.
        /// </summary>
        private void TreeMessagePreview(TreeNode node)
        {
            // Selection is ignored while a scan is running, because FolderList and the tree are
            // still being filled at that point.
            if (!scanningProcess)
            {
                try
                {
                    if (node != null)
                    {
                        string fullPath = "";
                        foldername = "";
                        fullPath = node.FullPath;
                        // Resetting currentFolderInfo means a failed lookup leaves no folder from
                        // the previous selection in place, and the load below is skipped.
                        currentFolderInfo = null;
                        try
                        {
                            // Each pass overwrites OSTFilePath, filename and FolderList with the
                            // current file's values. The loop stops at the first file holding a
                            // match, so these fields end up describing the matching file, or the
                            // last file when none matches.
                            foreach (sourceFileList ofileList in sourceFileListData)
                            {
                                OSTFilePath = filename = ofileList.FilePath;
                                FolderList = ofileList.FolderList;
                                // SelectedFolder is the node path with the file path removed. With
                                // the default backslash separator, a root node "C:\mail\a.pst" and
                                // a child "Inbox(5)" give FullPath "C:\mail\a.pst\Inbox(5)", which
                                // leaves "\Inbox(5)".
                                SelectedFolder = fullPath.Replace(filename, "");
                                if (FolderList != null)
                                {
                                    foreach (clsFolderList clist in FolderList)
                                    {
                                        if (clist.FullPath == node.FullPath)
                                        {
                                            // The first match wins. The break leaves the folder
                                            // loop, and the check below then leaves the file loop.
                                            currentFolderInfo = clist;
                                            break;
                                        }
                                    }
                                    if (currentFolderInfo != null)
                                        break;
                                }
                            }
                        }
                        catch
                        {
                        }

                        if (currentFolderInfo != null)
                        {
                            // The list view and the temporary header and message lists are reset
                            // before the worker fills them, so items from the previously selected
                            // folder do not mix in. The folder's container class is stored in the
                            // shared folderClass field first.
                            fastObjectListView1.ClearObjects();
                            folderClass = currentFolderInfo.folderInfo.ContainerClass;
                            tempMessageHeaderList = new List<ExMailHeaderClass>();
                            tempMessageList = new List<Aspose.Email.Mapi.MapiMessage>();

                            // Clearing the cached header list makes the null check below true, so
                            // each selection reloads the folder through the progress window.
                            currentFolderInfo.MessageHeaderList = null;
                            if (currentFolderInfo.MessageHeaderList == null)
                            {

                                ProgressWindow oProgressW = new ProgressWindow();

                                // The dialog title is chosen by _language. Any code not listed
                                // here falls back to English.
                                if (_language == "de")
                                {
                                    oProgressW.Text = "Bezig met laden :- " + currentFolderInfo.folderInfo.DisplayName;
                                }
                                else if (_language == "es")
                                {
                                    oProgressW.Text = "Cargando Mensaje :- " + currentFolderInfo.folderInfo.DisplayName;
                                }
                                else if (_language == "fr")
                                {
                                    oProgressW.Text = "Chargement du message :- " + currentFolderInfo.folderInfo.DisplayName;
                                }
                                else if (_language == "it")
                                {
                                    oProgressW.Text = "Caricamento messaggio :- " + currentFolderInfo.folderInfo.DisplayName;
                                }
                                else if (_language == "ja")
                                {
                                    oProgressW.Text = "メッセージの読み込み中:- " + currentFolderInfo.folderInfo.DisplayName;
                                }
                                else
                                {
                                    oProgressW.Text = "Loading Message :- " + currentFolderInfo.folderInfo.DisplayName;
                                }

                                // The dialog is passed to the worker as its state object, and
                                // LoadSelectFolderData casts it to IProgressCallback. The worker
                                // is queued before ShowDialog because ShowDialog blocks this UI
                                // thread until the dialog closes. The modal loop keeps processing
                                // messages, so the worker's Invoke calls still run in the
                                // meantime.
                                ThreadPool.QueueUserWorkItem(new WaitCallback(LoadSelectFolderData), oProgressW);

                                oProgressW.ShowDialog();
                            }
                            else
                            {
                                naviBar1.Enabled = false;


                                fastObjectListView1.AddObjects(currentFolderInfo.MessageHeaderList);
                                naviBar1.Enabled = true;
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message.ToString());
                }
            }
        }    
        /// <summary>
        /// Clears abortProcess and hands the selected calendar node to TreeMessagePreview. Any
        /// exception is shown to the user rather than escaping the event.
        /// </summary>
        private void treeViewCalendar_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                abortProcess = false;
                TreeNode node = treeViewCalendar.SelectedNode;
                TreeMessagePreview(node);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString());
            }
        }
        /// <summary>
        /// Same flow as the calendar handler, for the contact tree.
        /// </summary>
        private void treeViewContact_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                abortProcess = false;
                TreeNode node = treeViewContact.SelectedNode;
                TreeMessagePreview(node);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString());
            }
        }
        /// <summary>
        /// Same flow as the calendar handler, for the journal tree.
        /// </summary>
        private void treeViewJournal_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                abortProcess = false;
                TreeNode node = treeViewJournal.SelectedNode;
                TreeMessagePreview(node);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString());
            }
        }
        /// <summary>
        /// Same flow as the calendar handler, for the mail tree.
        /// </summary>
        private void treeViewMails_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                abortProcess = false;
                TreeNode node = treeViewMails.SelectedNode;
                TreeMessagePreview(node);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString());
            }
        }
        /// <summary>
        /// Same flow as the calendar handler, for the notes tree.
        /// </summary>
        private void treeViewNotes_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                abortProcess = false;
                TreeNode node = treeViewNotes.SelectedNode;
                TreeMessagePreview(node);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString());
            }
        }
        /// <summary>
        /// Same flow as the calendar handler, for the task tree.
        /// </summary>
        private void treeViewTask_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                abortProcess = false;
                TreeNode node = treeViewTask.SelectedNode;
                TreeMessagePreview(node);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString());
            }
        }
       
        /// <summary>
        /// Cascades the node's new check state to its descendants through HasCheckedChildNodes.
        /// BeginUpdate and EndUpdate suspend redrawing in between, so a large subtree repaints
        /// once.
        /// </summary>
        private void treeViewCalendar_AfterCheck(object sender, TreeViewEventArgs e)
        {
            treeViewCalendar.BeginUpdate();
            if (e.Node.Checked)
            {
                // Node Checked: Check/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, true);
            }
            else
            {
                // Node UnChecked: UnCheck/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, false);
            }
            treeViewCalendar.EndUpdate();
        }
        /// <summary>
        /// Same check cascade as the calendar tree, applied to the contact tree.
        /// </summary>
        private void treeViewContact_AfterCheck(object sender, TreeViewEventArgs e)
        {
            treeViewContact.BeginUpdate();
            if (e.Node.Checked)
            {
                // Node Checked: Check/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, true);
            }
            else
            {
                // Node UnChecked: UnCheck/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, false);
            }
            treeViewContact.EndUpdate();
        }
        /// <summary>
        /// Same check cascade as the calendar tree, applied to the journal tree.
        /// </summary>
        private void treeViewJournal_AfterCheck(object sender, TreeViewEventArgs e)
        {
            treeViewJournal.BeginUpdate();
            if (e.Node.Checked)
            {
                // Node Checked: Check/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, true);
            }
            else
            {
                // Node UnChecked: UnCheck/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, false);
            }
            treeViewJournal.EndUpdate();
        }
        /// <summary>
        /// Same check cascade as the calendar tree, applied to the mail tree.
        /// </summary>
        private void treeViewMails_AfterCheck(object sender, TreeViewEventArgs e)
        {
            treeViewMails.BeginUpdate();
            if (e.Node.Checked)
            {
                // Node Checked: Check/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, true);
            }
            else
            {
                // Node UnChecked: UnCheck/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, false);
            }
            treeViewMails.EndUpdate();
        }
        /// <summary>
        /// Same check cascade as the calendar tree, applied to the notes tree.
        /// </summary>
        private void treeViewNotes_AfterCheck(object sender, TreeViewEventArgs e)
        {
            treeViewNotes.BeginUpdate();
            if (e.Node.Checked)
            {
                // Node Checked: Check/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, true);
            }
            else
            {
                // Node UnChecked: UnCheck/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, false);
            }
            treeViewNotes.EndUpdate();
        }
        /// <summary>
        /// Same check cascade as the calendar tree, applied to the task tree.
        /// </summary>
        private void treeViewTask_AfterCheck(object sender, TreeViewEventArgs e)
        {
            treeViewTask.BeginUpdate();
            if (e.Node.Checked)
            {
                // Node Checked: Check/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, true);
            }
            else
            {
                // Node UnChecked: UnCheck/Homogenizing Childs...
                HasCheckedChildNodes(e.Node, false);
            }
            treeViewTask.EndUpdate();
        }

        /// <summary>
        /// Adds the nodes for a separator-delimited path, reusing nodes that already exist. Each
        /// node's key is the accumulated path with a trailing separator. For example, "Mail/Inbox"
        /// with '/' gives keys "Mail/" and "Mail/Inbox/", so existing ancestors are found and only
        /// the missing tail is added. An empty path yields a single node whose key is the separator
        /// alone and whose text is empty.
        /// </summary>
        private void PopulateTreeView(TreeView treeView, string path, char pathSeparator)
        {
            TreeNode lastNode = null;
            int imageIndex = 0;
            string subPathAgg = string.Empty;
            foreach (string subPath in path.Split(pathSeparator))
            {
                subPathAgg += subPath + pathSeparator;
                // Find with searchAllChildren set to true matches by key anywhere in the tree, not
                // only among the root nodes.
                TreeNode[] nodes = treeView.Nodes.Find(subPathAgg, true);
                if (nodes.Length == 0)
                {
                    // The icon is picked by exact segment name, and journal classes match by
                    // substring. Any other segment gets index 0.
                    if (subPath == "Notes Database")
                    {
                        imageIndex = 0;
                    }
                    else if (subPath == "Trash")
                    {
                        imageIndex = 5;
                    }
                    else if (subPath == "Sent")
                    {
                        imageIndex = 12;
                    }
                    else if (subPath == "Meetings By Category")
                    {
                        imageIndex = 3;
                    }
                    else if (subPath == "JunkMail")
                    {
                        imageIndex = 8;
                    }
                    else if (subPath == "Inbox")
                    {
                        imageIndex = 2;
                    }
                    else if (subPath == "Follow-Up")
                    {
                        imageIndex = 10;
                    }
                    else if (subPath == "Drafts")
                    {
                        imageIndex = 6;
                    }
                    else if (subPath == "Contacts")
                    {
                        imageIndex = 4;
                    }
                    else if (subPath == "Calendar")
                    {
                        imageIndex = 3;
                    }
                    else if (subPath == "All")
                    {
                        imageIndex = 0;
                    }
                    else if (subPath == "Alarms")
                    {
                        imageIndex = 3;
                    }
                    else if (subPath == "To do's")
                    {
                        imageIndex = 3;
                    }
                    else if (subPath == "Personal")
                    {
                        imageIndex = 0;
                    }
                    else if (subPath == "Incomplete")
                    {
                        imageIndex = 0;
                    }
                    else if (subPath == "Completed")
                    {
                        imageIndex = 0;
                    }
                    else if (subPath == "Journal" || subPath.Contains("IPF.Journal") || subPath.Contains("IPM.Journal"))
                    {
                        imageIndex = 7;
                    }
                    else
                    {
                        imageIndex = 0;
                    }
                  
                    // Invoke runs synchronously, so lastNode, which the lambda captures, is
                    // updated before the next segment is processed.
                    if (treeView1.InvokeRequired)
                    {
                        treeView1.Invoke(new MethodInvoker(() =>
                            {
                                if (lastNode == null)
                                {
                                    lastNode = treeView.Nodes.Add(subPathAgg, subPath, imageIndex, imageIndex);
                                }
                                else
                                {
                                    lastNode = lastNode.Nodes.Add(subPathAgg, subPath, imageIndex, imageIndex);
                                }
                            }));
                    }
                    else
                    {
                        if (lastNode == null)
                        {
                            lastNode = treeView.Nodes.Add(subPathAgg, subPath, imageIndex, imageIndex);
                        }
                        else
                        {
                            lastNode = lastNode.Nodes.Add(subPathAgg, subPath, imageIndex, imageIndex);
                        }
                    }
                }
                else
                {
                    // An existing node with this key becomes the parent for the next segment.
                    lastNode = nodes[0];
                }
            }
            lastNode = null;
        }   
        /// <summary>
        /// Registers the Aspose.Email license from an embedded string. Decrypt base64-decodes the
        /// string to text, DecompressString base64-decodes that text again and gunzips it, and the
        /// resulting UTF-8 text is handed to License.SetLicense as a stream. Any failure is
        /// swallowed. This runs before each storage file is opened.
        /// </summary>
        private void LoadLInformation()
        {
            try
            {
                string licdata = "ASPOSE_LICENSE_PLACEHOLDER";

                Aspose.Email.License license = new Aspose.Email.License();

                licdata = Decrypt(licdata);
                licdata = DecompressString(licdata);

                Stream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(licdata));
                stream.Seek(0, SeekOrigin.Begin);
                license.SetLicense(stream);
                stream.Close();
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Converts base64 text to a UTF-8 string. Malformed base64 throws FormatException, which
        /// LoadLInformation swallows.
        /// </summary>
        private static string Decrypt(string cipherText)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            return System.Text.Encoding.UTF8.GetString(cipherBytes);
        }
        /// <summary>
        /// Base64-decodes the text and reads it through a GZipStream as UTF-8. The nested using
        /// blocks dispose the reader, the gzip stream and the memory stream in reverse order. Input
        /// that is not gzip data throws InvalidDataException.
        /// </summary>
        private static string DecompressString(string compressedText)
        {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);
            using (MemoryStream memoryStream = new MemoryStream(gZipBuffer))
            using (System.IO.Compression.GZipStream gZipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gZipStream, System.Text.Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
        /// <summary>
        /// Scans one PST/OST file into treeView1 and the shared FolderList. Nothing happens if the
        /// file is missing or callback is null, since progress text goes through callback. It adds
        /// a root node keyed by the file path, loads the license and opens the storage. Each
        /// top-level folder then gets a child node, a clsFolderList record and a recursive walk of
        /// its subfolders. The finished list is stored on soFileList.FolderList, which
        /// TreeMessagePreview later searches.
        /// </summary>
        private void StartOSTPSTScaningProcess(sourceFileList soFileList)
        {
            int imageIndex = 0;
            TreeNode Node = null;
            if (File.Exists(soFileList.FilePath))
            {
                if (callback != null)
                {
                    imageIndex = 0;

                    try
                    {
                        // Invoke runs the lambda synchronously on the UI thread, so Node is
                        // assigned before the folder loop reads it. If adding the node fails, the
                        // exception is swallowed and Node stays null. Each folder's Node.Nodes.Add
                        // then throws into its per-folder catch.
                        if (MailFrom.InvokeRequired)
                        {
                            MailFrom.Invoke(new MethodInvoker(() => {
                                callback.SetText("Scanning File : " + soFileList.FilePath);
                                Node = treeView1.Nodes.Add(soFileList.FilePath,soFileList.FilePath, imageIndex, imageIndex);
                                soFileList.RootNode = Node;
                            }));
                        }
                        else
                        {
                            callback.SetText("Scanning File : " + soFileList.FilePath);
                            Node = treeView1.Nodes.Add(soFileList.FilePath);
                            soFileList.RootNode = Node;
                        }
                       
                    }
                    catch
                    {

                    }
                    try
                    {
                        LoadLInformation();
                        using (personalStorage = Aspose.Email.Storage.Pst.PersonalStorage.FromFile(soFileList.FilePath))
                        {
                            // FolderList is replaced with a fresh list for each file, so each
                            // sourceFileList entry keeps its own list. GetSubFolderData appends to
                            // this same field during the recursion.
                            FolderList = new List<clsFolderList>();
                            try
                            {
                                // Iterate through all the sub folders available in the folder by recursive calling
                                foreach (FolderInfo folderInfo in personalStorage.RootFolder.GetSubFolders())
                                {
                                    // Create sub node for the current folder accordingly 
                                    if (!callback.IsAborting)
                                    {
                                        try
                                        {
                                            TreeNode tempNode = null;
                                            // ContentCount is read before the UI invoke. A nonzero
                                            // count is appended to the node text, so "Inbox" with
                                            // 12 items becomes "Inbox(12)", and that suffixed text
                                            // is part of the FullPath recorded below.
                                            var countmessage = folderInfo.ContentCount;

                                            if (treeView1.InvokeRequired)
                                            {
                                                treeView1.Invoke(new MethodInvoker(() => {
                                                    imageIndex = GetImageIndex(folderInfo.DisplayName, folderInfo.ContainerClass);
                                                    tempNode = Node.Nodes.Add(folderInfo.DisplayName, folderInfo.DisplayName, imageIndex, imageIndex);

                                                    if (countmessage != 0)
                                                    {
                                                        tempNode.Text = tempNode.Text + "(" + countmessage.ToString() + ")";
                                                    }

                                                    callback.SetText("Folder : " + tempNode.Text);
                                                }));
                                            }
                                            else
                                            {
                                                imageIndex = GetImageIndex(folderInfo.DisplayName, folderInfo.ContainerClass);
                                                tempNode = Node.Nodes.Add(folderInfo.DisplayName, folderInfo.DisplayName, imageIndex, imageIndex);

                                                if (countmessage != 0)
                                                {
                                                    tempNode.Text = tempNode.Text + "(" + countmessage.ToString() + ")";
                                                }

                                                callback.SetText("Folder : " + tempNode.Text);
                                            }

                                            try
                                            {
                                                clsFolderList oData = new clsFolderList();
                                                oData.folderInfo = folderInfo;
                                                oData.TreeNode = tempNode;
                                                // FullPath is taken after the count suffix is added,
                                                // which is the form TreeMessagePreview compares
                                                // against.
                                                oData.FullPath = tempNode.FullPath;
                                                this.FolderList.Add(oData);

                                                // A folder is recorded before its subfolders, so
                                                // FolderList ends up in depth-first pre-order. A
                                                // failure in one folder is swallowed and the loop
                                                // moves on to the next.
                                                GetSubFolderData(personalStorage, folderInfo, tempNode);
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                                // Once IsAborting is set, the remaining folders are still
                                // enumerated but skipped. The partial list is still stored on
                                // soFileList here.
                                soFileList.FolderList = this.FolderList;
                            }
                            catch (FileNotFoundException exp)
                            { MessageBox.Show(exp.Message); }
                            catch (FileLoadException exp)
                            { MessageBox.Show(exp.Message); }
                            catch (Exception exp)
                            { MessageBox.Show(exp.Message); }
                        }
                    }
                    catch (Exception exp)
                    {
                        MessageBox.Show(exp.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a folder display name or container class to an icon index. Checks run top to bottom
        /// and the first match wins, with exact-name tests placed ahead of class substring tests.
        /// "Inbox" gives 2 whatever its class, while a folder named "Meetings" with class
        /// "IPF.Appointment" gives 3. Unmatched folders, and folders named "All", "Personal",
        /// "Incomplete" or "Completed", get 0.
        /// </summary>
        private int GetImageIndex(string FolderName, string FolderClass)
        {
            int imageIndex = 0;

            if (FolderName == "Trash" || FolderName == "Deleted Items")
            {
                imageIndex = 5;
            }
            else if (FolderName == "Sent" || FolderName == "Sent Items")
            {
                imageIndex = 12;
            }
            else if (FolderName == "Meetings By Category")
            {
                imageIndex = 3;
            }
            else if (FolderName == "JunkMail")
            {
                imageIndex = 8;
            }
            else if (FolderName == "Inbox")
            {
                imageIndex = 2;
            }
            else if (FolderName == "Follow-Up")
            {
                imageIndex = 10;
            }
            else if (FolderName == "Drafts")
            {
                imageIndex = 6;
            }
            else if (FolderName == "Contacts" || FolderClass.Contains("IPF.Contact") || FolderClass.Contains("IPM.Contact"))
            {
                imageIndex = 4;
            }
            else if (FolderName == "Calendar" || FolderClass.Contains("IPF.Appointment") || FolderClass.Contains("IPM.Appointment"))
            {
                imageIndex = 3;
            }
            else if (FolderName == "Notes" || FolderClass.Contains("IPF.StickyNote") || FolderClass.Contains("IPM.StickyNote"))
            {
                imageIndex = 9;
            }
            else if (FolderName == "Journal" || FolderClass.Contains("IPF.Journal") || FolderClass.Contains("IPM.Journal"))
            {
                imageIndex = 7;
            }
            else if (FolderName == "All")
            {
                imageIndex = 0;
            }
            else if (FolderName == "To do's" || FolderName == "Alarms" || FolderName == "Task" || FolderClass.Contains("IPF.Task") || FolderClass.Contains("IPM.Task"))
            {
                imageIndex = 13;
            }
            else if (FolderName == "Personal")
            {
                imageIndex = 0;
            }
            else if (FolderName == "Incomplete")
            {
                imageIndex = 0;
            }
            else if (FolderName == "Completed")
            {
                imageIndex = 0;
            }
            else
            {
                imageIndex = 0;
            }


            return imageIndex;
        }
        /// <summary>
        /// Recursively adds nodes and clsFolderList records under Node for every subfolder of
        /// SubfolderInfo. It works like the top-level loop in StartOSTPSTScaningProcess, but also
        /// treats a failing ContentCount as 0 and tolerates a null parent Node. When no node is
        /// created, reading tempNode.FullPath throws and the catch swallows it, so that folder and
        /// its whole subtree are left out of FolderList.
        /// </summary>
        private void GetSubFolderData(PersonalStorage personalStorage, FolderInfo SubfolderInfo, TreeNode Node)
        {
            int imageIndex = 10;
            try
            {

                foreach (Aspose.Email.Storage.Pst.FolderInfo folderInfo in SubfolderInfo.GetSubFolders())
                {
                    // Create sub node for the current folder accordingly 
                    if (!callback.IsAborting)
                    {
                        try
                        {
                            TreeNode tempNode = null;
                            int countmessage = 0;
                            try
                            {
                                try
                                {
                                    // A failure reading ContentCount leaves the count at 0, so no
                                    // suffix is added to the node text.
                                    countmessage = folderInfo.ContentCount;
                                }
                                catch
                                {

                                }
                                if (treeView1.InvokeRequired)
                                {
                                    treeView1.Invoke(new MethodInvoker(() => {
                                        try
                                        {
                                            if (Node != null)
                                            {
                                                imageIndex = GetImageIndex(folderInfo.DisplayName, folderInfo.ContainerClass);
                                                tempNode = Node.Nodes.Add(folderInfo.DisplayName, folderInfo.DisplayName, imageIndex, imageIndex);
                                                if (tempNode != null)
                                                {
                                                    if (countmessage != 0)
                                                    {
                                                        tempNode.Text = tempNode.Text + "(" + countmessage.ToString() + ")";
                                                    }
                                                }
                                                callback.SetText("Folder : " + tempNode.Text);
                                            }
                                        }
                                        catch
                                        {

                                        }
                                    }));
                                }
                                else
                                {
                                    try
                                    {
                                        if (Node != null)
                                        {
                                            imageIndex = GetImageIndex(folderInfo.DisplayName, folderInfo.ContainerClass);
                                            tempNode = Node.Nodes.Add(folderInfo.DisplayName, folderInfo.DisplayName, imageIndex, imageIndex);

                                            if (tempNode != null)
                                            {
                                                if (countmessage != 0)
                                                {
                                                    tempNode.Text = tempNode.Text + "(" + countmessage.ToString() + ")";
                                                }
                                            }
                                            callback.SetText("Folder : " + tempNode.Text);
                                        }
                                    }
                                    catch
                                    {

                                    }

                                }
                            }
                            catch
                            {

                            }

                            try
                            {
                                clsFolderList oData = new clsFolderList();
                                oData.folderInfo = folderInfo;
                                oData.TreeNode = tempNode;
                                oData.FullPath = tempNode.FullPath;
                                this.FolderList.Add(oData);
                                // Recursing with the new node as parent produces depth-first
                                // pre-order in FolderList. Depth is bounded only by how deeply the
                                // storage nests its folders.
                                GetSubFolderData(personalStorage, folderInfo, tempNode);
                            }
                            catch
                            {

                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Classifies a container or message class string by substring. The first match wins, in
        /// the order calendar, journal, contacts, distlist, tasks, note, and anything else,
        /// including an empty string, gives "mail". For example, "IPM.Appointment.Meeting" gives
        /// "calendar". A null string throws NullReferenceException.
        /// </summary>
        private string GetMessageType(string str)
        {
            string MsgType = "mail";

            if (str.Contains("IPF.Appointment") || str.Contains("IPM.Appointment"))
            {
                MsgType = "calendar";
            }
            else if (str.Contains("IPF.Journal") || str.Contains("IPM.Journal"))
            {
                MsgType = "journal";
            }
            else if (str.Contains("IPF.Contact") || str.Contains("IPM.Contact"))
            {
                MsgType = "contacts";
            }
            else if (str.Contains("IPF.DistList") || str.Contains("IPM.DistList"))
            {
                MsgType = "distlist";
            }

            else if (str.Contains("IPF.Task") || str.Contains("IPM.Task") || str.Contains("IPF.TaskRequest") || str.Contains("IPM.TaskRequest"))
            {
                MsgType = "tasks";
            }
            else if (str.Contains("IPF.StickyNote") || str.Contains("IPM.StickyNote"))
            {
                MsgType = "note";
            }
            else
            {
                MsgType = "mail";
            }

            return MsgType;
        }
        /// <summary>
        /// Returns plain text for RTF input and returns any other input unchanged. RTF is detected
        /// by a case-insensitive search for "\rtf1\" or "\rtf\", which the usual "{\rtf1\ansi"
        /// header matches. Any exception, including one from a null argument, yields an empty
        /// string.
        /// </summary>
        private static string ConvertRTF2TEXT(string rtf)
        {
            try
            {
                if (rtf.ToLower().Contains(@"\rtf1\") || rtf.ToLower().Contains(@"\rtf\"))
                    return RichTextStripper.StripRichTextFormat(rtf);
                else
                {
                    return rtf;
                }
            }
            catch
            {
                return "";
            }
        
        }
        /// <summary>
        /// Only requests cancellation: CancelAsync sets CancellationPending, and the worker's own
        /// loop must check that flag and stop. Nothing happens when no worker exists or when it was
        /// created without cancellation support.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (bwscanning != null)
            {
                if (bwscanning.WorkerSupportsCancellation)
                {
                    // Cancel the asynchronous operation.
                    bwscanning.CancelAsync();
                }
            }
        }
        /// <summary>
        /// Same flow as the other AfterSelect handlers, for the main tree that the scan fills.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                abortProcess = false;
                TreeNode node = treeView1.SelectedNode;
                TreeMessagePreview(node);
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message.ToString());
            }
        }
        /// <summary>
        /// Deletes the files directly inside path and leaves subdirectories and their contents in
        /// place. Files that cannot be deleted are skipped silently, and a missing directory is a
        /// no-op.
        /// </summary>
        public void DeleteDirectoryFiles(string path)
        {
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {

                    }
                }
            }
        }
        /// <summary>
        /// Thread-pool worker queued by TreeMessagePreview. It stores the progress window in the
        /// shared callback field and disables navigation and the tree on the UI thread. Unless the
        /// user has already aborted, it empties EDBTempPath and extracts currentFolderInfo's items.
        /// Controls are re-enabled on both the success and the failure path, and callback.End()
        /// runs afterwards in either case.
        /// </summary>
        private void LoadSelectFolderData(object status)
        {
            callback = status as IProgressCallback;
            try
            {
                if (treeView1.InvokeRequired)
                {
                    // Invoke blocks this worker until the UI thread has disabled the controls, so
                    // the user cannot pick another folder while currentFolderInfo is in use.
                    treeView1.Invoke(new MethodInvoker(() => {
                        this.naviBar1.Enabled = false;
                        treeView1.Enabled = false;
                        progressBar1.Style = ProgressBarStyle.Blocks;
                        progressBar1.Visible = true;
                    }));
                }
                else
                {
                    this.naviBar1.Enabled = false;
                    treeView1.Enabled = false;
                    progressBar1.Visible = true;
                    progressBar1.Style = ProgressBarStyle.Blocks;
                }

                Thread.Sleep(100);

                if (!callback.IsAborting)
                {
                    // Files from the previously loaded folder are removed first. The directory is
                    // created when missing, since DeleteDirectoryFiles does nothing in that case.
                    DeleteDirectoryFiles(EDBTempPath);
                    if (!Directory.Exists(EDBTempPath))
                    {
                        Directory.CreateDirectory(EDBTempPath);
                    }
                    ExtractMessageItems(currentFolderInfo);
                }
                if (treeView1.InvokeRequired)
                {
                    treeView1.Invoke(new MethodInvoker(() => {
                        this.naviBar1.Enabled = true;
                        treeView1.Enabled = true;
                        progressBar1.Visible = false;
                        progressBar1.Style = ProgressBarStyle.Marquee;
                    }));

                }
                else
                {
                    this.naviBar1.Enabled = true;
                    treeView1.Enabled = true;
                    progressBar1.Style = ProgressBarStyle.Marquee;
                    progressBar1.Visible = false;
                }

            }
            catch (Exception exp)
            {
                // This handler runs on the pool thread, so the controls are restored through
                // Invoke. The message box is then shown from the worker thread.
                this.Invoke(new MethodInvoker(() => {
                    this.naviBar1.Enabled = true;
                    treeView1.Enabled = true;
                    progressBar1.Visible = false;
                }));
                MessageBox.Show(exp.Message);
            }
           
            callback.End();
            // Clearing callback leaves it null until something sets it again, and
            // StartOSTPSTScaningProcess does nothing while it is null.
            callback = null;

        }
        /// <summary>
        /// Removes each listed punctuation character from the name, including '.', so an extension
        /// is merged into the name: "Re: Q&amp;A (1).msg" becomes "Re QA 1msg". Spaces, backslash
        /// and '|' pass through unchanged.
        /// </summary>
        private static string CleanFileName(string fileName)
        {
            fileName = fileName.Replace(":", "");
            fileName = fileName.Replace("!", "");
            fileName = fileName.Replace("#", "");
            fileName = fileName.Replace("$", "");
            fileName = fileName.Replace("%", "");
            fileName = fileName.Replace("&", "");
            fileName = fileName.Replace("'", "");
            fileName = fileName.Replace("(", "");
            fileName = fileName.Replace(")", "");
            fileName = fileName.Replace("+", "");
            fileName = fileName.Replace(",", "");
            fileName = fileName.Replace(".", "");
            fileName = fileName.Replace(";", "");
            fileName = fileName.Replace("=", "");
            fileName = fileName.Replace("@", "");
            fileName = fileName.Replace("[", "");
            fileName = fileName.Replace("]", "");
            fileName = fileName.Replace("^", "");
            fileName = fileName.Replace("`", "");
            fileName = fileName.Replace("{", "");
            fileName = fileName.Replace("}", "");
            fileName = fileName.Replace("~", "");
            fileName = fileName.Replace("\"", "");
            fileName = fileName.Replace("/", "");
            fileName = fileName.Replace("*", "");
            fileName = fileName.Replace("<", "");
            fileName = fileName.Replace(">", "");
            fileName = fileName.Replace("?", "");
            fileName = fileName.Replace("*", "");

            return fileName;
        }
    }
}
