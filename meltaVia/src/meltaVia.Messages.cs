/*
 * Loads the messages of one personal-storage folder into a header list, saving each message as a
 * temporary .msg-format file, and renders a selected message into the preview panes. Message
 * loading runs off the UI thread, so every control update is marshalled with Invoke when
 * InvokeRequired is true. The form also keeps the folder tree's check boxes in step with the
 * FolderList entries. On load it applies localized labels for the stored language code, sets up
 * the list columns and icon lists, and builds a language menu; choosing an entry rewrites the
 * setting and restarts the application. Loading must run before preview: OSTPSTMailView reopens
 * the file whose path ExtractMessageItems stored in each header's cPath, and both write
 * attachments and bodies into EDBTempPath.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;
using BrightIdeasSoftware;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using mrgLogSrv;

namespace meltaVia
{
    public partial class meltaVia : Form
    {
        /// <summary>
        /// Opens the storage file named by the form's filename field, finds the folder by the entry
        /// id held in cFolderInfo, and walks its contents. Each message is saved to EDBTempPath,
        /// and a header for it goes to the list view and to tempMessageHeaderList. That list is
        /// then stored on cFolderInfo as its MessageHeaderList. A failure on one item is swallowed
        /// and the loop moves on, while a failure opening the file is shown in a message box. The
        /// progress bar and status texts are reset at the end in every case.
        /// </summary>
        private  void ExtractMessageItems(clsFolderList cFolderInfo)
        {
            try         
            {
                // An abort requested before the run starts skips opening the storage file, but the
                // progress reset at the end still runs.
                if (!callback.IsAborting)
                {
                    // Clears the form's abortProcess flag for this run; the loop itself stops on
                    // callback.IsAborting, not on this field.
                    abortProcess = false;
                    // The opened storage is also kept in the personalStorage field, which the loop
                    // uses to extract messages; the using block disposes it at the end, so the
                    // field must not be used after this method returns.
                    using (PersonalStorage storage = personalStorage = PersonalStorage.FromFile(filename))
                    {
                        // When no folder matches the entry id, nothing is listed, but the header
                        // list is still assigned to cFolderInfo after this block.
                        var folder = storage.GetFolderById(cFolderInfo.folderInfo.EntryId);
                        if (folder != null)
                        {
                            int indexFrom = 0;
                            // The progress range is one larger than the item count: a folder of 10
                            // items gives Begin(0, 11) and a Maximum of 11, and the counter i only
                            // reaches 10, so the bar value never goes past the maximum.
                            int counter = folder.ContentCount;                            
                            var contents = folder.GetContents(true);
                            // treeView1 only serves as the handle for getting onto the UI thread;
                            // the delegate touches the callback and the progress bar, not the
                            // tree.
                            if(treeView1.InvokeRequired)
                            {
                                treeView1.Invoke((MethodInvoker)delegate
                                {
                                    callback.Begin(indexFrom, counter + 1);
                                    progressBar1.Maximum = counter + 1;
                                });

                            }
                            else
                            {
                                callback.Begin(indexFrom, counter + 1);
                                progressBar1.Maximum = counter + 1;
                            }                            
                            // An empty folder skips the loop, so the callback is begun but never
                            // stepped, and an unchanged header list is assigned.
                            if (counter > 0)
                            {                                 
                                // i numbers the headers that were actually built; it rises only
                                // after a header is added, so an item whose extraction throws does
                                // not use up a number.
                                int i = 0;
                                foreach (var item in contents)
                                { 
                                    // Abort is checked at the top of each item, and a break still
                                    // lets the headers gathered so far be stored on the folder
                                    // info.
                                    if (callback.IsAborting)
                                    {
                                        break;
                                    }
                                    if (!callback.IsAborting)
                                    {
                                        // Any exception for one item, including a null message,
                                        // ends only that item, so a single unreadable message does
                                        // not stop the rest of the folder.
                                        try
                                        {
                                            // Extraction goes through the personalStorage field,
                                            // which at this point holds the same storage that the
                                            // using block opened.
                                            var message = personalStorage.ExtractMessage(item);
                                            if(message!=null)
                                            {
                                                // The file name comes from the item's entry id
                                                // string, so loading the same folder again
                                                // overwrites the same files instead of adding
                                                // copies.
                                                string filenameMsg = item.EntryIdString + ".xxx";
                                                filenameMsg = CleanFileName(filenameMsg);
                                                // PathCombine splits the cleaned name on slashes and
                                                // backslashes, so any separator left in it would
                                                // become a subdirectory of EDBTempPath; messagePath
                                                // is a form field that is copied into the header
                                                // below.
                                                messagePath = PathCombine(EDBTempPath, filenameMsg);                                                
                                                // Saved with the default .msg options so that
                                                // OSTPSTMailView can read the file back with
                                                // MapiMessage.FromFile when the row is selected.
                                                message.Save(messagePath, Aspose.Email.SaveOptions.DefaultMsg);
                                            }
                                            // The header fields line up with the aspect names
                                            // bound in SetupColumns, so each one fills the
                                            // matching list column.
                                            ExMailHeaderClass tempheader = new ExMailHeaderClass();
                                            // The attachment flag is kept as the text "True" or
                                            // "False", which is what the Attachment column shows.
                                            if(message.Attachments.Count >0)
                                            {
                                                tempheader.szATTSTAT = "True";
                                            }
                                            else
                                            {
                                                tempheader.szATTSTAT = "False";
                                            }
                                            tempheader.cPath = messagePath;
                                            tempheader.szNo = i;
                                            // The delivery time becomes text in the current
                                            // culture's date format, so the Date column follows
                                            // the machine's regional settings.
                                            tempheader.szDate = message.DeliveryTime.ToString();
                                            tempheader.szFrom = message.SenderName;
                                            tempheader.szTYPE = message.MessageClass;
                                            // The address is appended only when it is neither
                                            // empty nor null and does not contain "cn=" in any
                                            // letter case. Directory-style addresses are skipped,
                                            // and the name then stands alone. Otherwise the From
                                            // text is the name followed directly by the address in
                                            // angle brackets, with no space between them.
                                            if (message.SenderEmailAddress != "" && message.SenderEmailAddress != null && !message.SenderEmailAddress.ToLower().Contains("cn="))
                                            {
                                                tempheader.szFrom += "<" + message.SenderEmailAddress + ">";
                                            }                                         
                                            tempheader.szSubject = message.Subject;
                                            
                                            // The row is added and the bar set on the UI thread;
                                            // the bar takes i before the increment below, so it
                                            // shows 0 while the first row is added.
                                            if (fastObjectListView1.InvokeRequired)
                                            {
                                                fastObjectListView1.Invoke((MethodInvoker)delegate
                                                {
                                                    progressBar1.Value = i;
                                                    fastObjectListView1.AddObject(tempheader);
                                                });
                                            }
                                            else
                                            {
                                                progressBar1.Value = i;
                                                fastObjectListView1.AddObject(tempheader);
                                            }
                                            // This field is not cleared in this method, so headers
                                            // from earlier runs on the same form stay in it; the
                                            // same list instance is handed to cFolderInfo at the
                                            // end.
                                            tempMessageHeaderList.Add(tempheader);

                                            // Incrementing before the status update makes the
                                            // shown count 1-based: the third message of ten reads
                                            // 3/10.
                                            i = i + 1;
                                            // The status line and the callback step are updated
                                            // only when the subject is not null; for a message
                                            // with no subject the bar keeps the value set just
                                            // before.
                                            if (treeView1.InvokeRequired)
                                            {
                                                treeView1.Invoke((MethodInvoker)delegate
                                                {
                                                    // Errors inside the delegate are swallowed here, so
                                                    // a failed status update does not end the handling
                                                    // of the item.
                                                    try
                                                    {
                                                        if (message.Subject != null)
                                                        {
                                                            progressBar1.Value = i;
                                                            // The language code picks the wording, and the same
                                                            // text goes to the status label and to the callback;
                                                            // any code other than de, es, fr, it or ja falls
                                                            // through to English.
                                                            if (_language == "de")
                                                            {
                                                                toolStripStatusL1.Text = "Bezig met laden: " + i.ToString() + "/" + counter.ToString() + ": (" + message.Subject.ToString() + " )";
                                                                callback.SetText("Bezig met laden: " + i.ToString() + "/" + counter.ToString() + ": (" + message.Subject.ToString() + ")");
                                                            }
                                                            else if (_language == "es")
                                                            {
                                                                toolStripStatusL1.Text = "Cargando mensaje: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                                callback.SetText("Cargando mensaje: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                            }
                                                            else if (_language == "fr")
                                                            {
                                                                toolStripStatusL1.Text = "Chargement du message : " + i.ToString() + "/" + counter.ToString() + " : ( " + message.Subject.ToString() + " )";
                                                                callback.SetText("Chargement du message : " + i.ToString() + "/" + counter.ToString() + " : ( " + message.Subject.ToString() + " )");
                                                            }
                                                            else if (_language == "it")
                                                            {
                                                                toolStripStatusL1.Text = "Caricamento messaggio: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                                callback.SetText("Caricamento messaggio: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                            }
                                                            else if (_language == "ja")
                                                            {
                                                                toolStripStatusL1.Text = "メッセージの読み込み中: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                                callback.SetText("メッセージの読み込み中: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                            }
                                                            else
                                                            {
                                                                toolStripStatusL1.Text = "Loading Message : " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                                callback.SetText("Loading Message : " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                            }
                                                            // The callback is stepped to the 1-based count after
                                                            // its text is set, so its position matches the
                                                            // number shown in the text.
                                                            callback.StepTo(i);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }

                                                });
                                            }
                                            else
                                            {
                                                // The same update runs directly when the loop is
                                                // already on the UI thread; here the callback is
                                                // stepped before its text is set.
                                                try
                                                {
                                                    if (message.Subject != null)
                                                    {
                                                        progressBar1.Value = i;
                                                        callback.StepTo(i);
                                                        if (_language == "de")
                                                        {
                                                            toolStripStatusL1.Text = "Bezig met laden: " + i.ToString() + "/" + counter.ToString() + ": (" + message.Subject.ToString() + " )";
                                                            callback.SetText("Bezig met laden: " + i.ToString() + "/" + counter.ToString() + ": (" + message.Subject.ToString() + ")");
                                                        }
                                                        else if (_language == "es")
                                                        {
                                                            toolStripStatusL1.Text = "Cargando mensaje: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                            callback.SetText("Cargando mensaje: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                        }
                                                        else if (_language == "fr")
                                                        {
                                                            toolStripStatusL1.Text = "Chargement du message : " + i.ToString() + "/" + counter.ToString() + " : ( " + message.Subject.ToString() + " )";
                                                            callback.SetText("Chargement du message : " + i.ToString() + "/" + counter.ToString() + " : ( " + message.Subject.ToString() + " )");
                                                        }
                                                        else if (_language == "it")
                                                        {
                                                            toolStripStatusL1.Text = "Caricamento messaggio: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                            callback.SetText("Caricamento messaggio: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                        }
                                                        else if (_language == "ja")
                                                        {
                                                            toolStripStatusL1.Text = "メッセージの読み込み中: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                            callback.SetText("メッセージの読み込み中: " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                        }
                                                        else
                                                        {
                                                            toolStripStatusL1.Text = "Loading Message : " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )";
                                                            callback.SetText("Loading Message : " + i.ToString() + "/" + counter.ToString() + ": ( " + message.Subject.ToString() + " )");
                                                        }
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
                                    }
                                }
                            }
                        }
                        // This assignment sits outside the folder check, so a missing folder, an
                        // empty folder or an aborted run still leaves cFolderInfo with the shared
                        // header list.
                        cFolderInfo.MessageHeaderList = tempMessageHeaderList;
                    }
                }
            }
            catch (Exception exp)
            {
                // Only the exception's message text is shown; the reset below still runs
                // afterwards.
                MessageBox.Show(exp.Message);
            }
            // Clears the bar and both status texts after success, failure or abort; MailSubject is
            // used only to get onto the UI thread.
            if (MailSubject.InvokeRequired)
            {
                MailSubject.Invoke((MethodInvoker)delegate
                {
                    progressBar1.Value = 0;
                    statusStrip1.Text = "";
                    toolStripStatusL1.Text = "";
                });
            }
            else
            {
                progressBar1.Value = 0;
                statusStrip1.Text = "";
                toolStripStatusL1.Text = "";
            }
        }
        /// <summary>
        /// Looks through FolderList for the first entry whose tree node has the same full path as
        /// the given node, ignoring case, and gives that node the requested check state. The break
        /// stops at the first match, so when two entries share a path, only the first is updated.
        /// An entry that throws, for example one with no tree node, is skipped and the search
        /// continues.
        /// </summary>
        private void CheckUncheckedFolder(TreeNode node, bool status)
        {
            try
            {
                if(FolderList!=null && FolderList.Count >0)
                {
                    foreach(clsFolderList objfolder in FolderList)
                    {
                        try
                        {
                            if(objfolder.TreeNode.FullPath.ToLower()==node.FullPath.ToLower())
                            {
                                objfolder.TreeNode.Checked = status;
                                break;
                            }
                        }
                        catch   {  }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Pushes a node's new check state down to all of its descendants and then to the matching
        /// FolderList entry. BeginUpdate and EndUpdate hold back redrawing while the cascade runs.
        /// Setting a child's Checked property from code raises this handler again for that child,
        /// so each subtree is walked again inside the cascade.
        /// </summary>
        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                treeView1.BeginUpdate();
                if (e.Node.Checked)
                {
                    HasCheckedChildNodes(e.Node, true);
                    CheckUncheckedFolder(e.Node, true);
                }
                else
                {
                    HasCheckedChildNodes(e.Node, false);
                    CheckUncheckedFolder(e.Node, false);
                }
                treeView1.EndUpdate();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Gives every descendant of the node the requested check state, depth first. A leaf
        /// returns false, and a parent returns true only when a child call returns true. So the
        /// result is false for every tree, the early return is never taken and every descendant is
        /// visited; the callers ignore the result.
        /// </summary>
        private bool HasCheckedChildNodes(TreeNode node, bool ischecked)
        {
            if (node.Nodes.Count == 0)
                return false;

            foreach (TreeNode childNode in node.Nodes)
            {
                childNode.Checked = ischecked;
                if (HasCheckedChildNodes(childNode, ischecked))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// The from argument is a regular expression, not literal text, so characters such as a dot
        /// or parentheses keep their regex meaning. For example, from "a.c" matches "ABC", and a $
        /// sign in to is read as a substitution.
        /// </summary>
        private string ReplaceInsensitive(string str, string from, string to)
        {
            str = Regex.Replace(str, from, to, RegexOptions.IgnoreCase);
            return str;
        }
        /// <summary>
        /// Joins each segment of append onto sourcePath with Path.Combine, splitting on both slash
        /// kinds and dropping empty segments. For example, a base of C:\tmp with "a//b\c.msg" gives
        /// C:\tmp\a\b\c.msg. A null or empty append returns sourcePath unchanged.
        /// </summary>
        private string PathCombine(string sourcePath, string append)
        {
            if (!string.IsNullOrEmpty(append))
            {
                foreach (var pathPart in append.Split(new[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!string.IsNullOrEmpty(pathPart))
                        sourcePath = Path.Combine(sourcePath, pathPart);

                }
            }
            return sourcePath;
        }
        /// <summary>
        /// Reads the language code from configuration and relabels the menus, toolbar, header
        /// labels, tabs and navigation bands to match. It then prepares the list columns and icon
        /// lists, sets the trial buttons, orders the navigation bands and fills the language menu.
        /// A failure while relabelling leaves the designer texts and does not stop the steps after
        /// it.
        /// </summary>
        private void meltaVia_Load(object sender, EventArgs e)
        {
            try
            {
                ChangeLanguage objlang = new ChangeLanguage();
                _language = objlang.GetLangConfig("language");
                // Only de, es, fr, it and ja have their own labels; any other code, including an
                // empty one, gets the English texts.
                if (_language == "de")
                {
                    // The spaces around each caption are kept inside the text, and they widen the
                    // menu and toolbar items.
                    MainMenuFile.Text = "       Bestand       ";
                    MainMenuOpen.Text = "       Open       ";
                    MainExportMailbox.Text = "       Postbus exporteren       ";
                    MainExit.Text = "       Uitgang       ";
                    MainHelp.Text = "       Hulp       ";
                    MainAboutUs.Text = "       Over       ";
                    submitReviewToolStripMenuItem.Text = "       Review versturen       ";

                    toolStripOpen.Text = "         Bestand toevoegen         ";
                    toolStripConvert.Text = "         Overzetten         ";
                    toolStripOffice365.Text = "        Office 365         ";
                    toolStripButton1.Text = "         Imap Gmail         ";
                    toolStripButtonBuyNow.Text = "         Koop nu         ";
                    toolStripButtonActivateNow.Text = "         activering         ";
                    toolStripExit.Text = "         Uitgang         ";

                    MailFrom.Text = "Van :";
                    MailDate.Text = "Datum :";                    
                    MailTo.Text = "Naar:";
                    MailCc.Text = "CC:";

                    tabPageMailPreview.Text = "\t              E-mail voorbeeld           ";

                    tabPageMailAttachment.Text = "\t          Bijlagen            ";
                    naviBandCalendar.Text = "Kalender";
                    naviBandJournal.Text = "logboek";
                    naviBandFolder.Text = "mappen";
                    naviBandMail.Text = "Mailen";
                    naviBandTask.Text = "Taak";
                    naviBandContact.Text = "Contact";
                    naviBandNotes.Text = "Notities";
                }
                else if (_language == "es")
                {
                    MainMenuFile.Text = "       Archivo       ";
                    MainMenuOpen.Text = "       Abierto       ";
                    MainExportMailbox.Text = "       Buzón de exportación       ";
                    MainExit.Text = "       Salida       ";
                    MainHelp.Text = "       Ayuda       ";
                    MainAboutUs.Text = "       Acerca de       ";
                    submitReviewToolStripMenuItem.Text = "       Enviar opinión       ";

                    toolStripOpen.Text = "         Agregar archivo         ";
                    toolStripConvert.Text = "      Convertir         ";
                    toolStripOffice365.Text = "         Oficina 365         ";
                    toolStripButton1.Text = "         Mapa de Gmail         ";
                    toolStripButtonBuyNow.Text = "         Comprar ahora         ";
                    toolStripButtonActivateNow.Text = "         Activación         ";
                    toolStripExit.Text = "         Salida         ";

                    MailFrom.Text = "De :";
                    MailDate.Text = "Fecha :";
                    MailTo.Text = "A:";
                    MailCc.Text = "CC:";

                    tabPageMailPreview.Text = "\t             Vista previa de correo           ";

                    tabPageMailAttachment.Text = "\t          Archivos adjuntos            ";
                    naviBandCalendar.Text = "Calendario";
                    naviBandJournal.Text = "Diario";
                    naviBandFolder.Text = "Carpetas";
                    naviBandMail.Text = "Correos";
                    naviBandTask.Text = "Tarea";
                    naviBandContact.Text = "Contacto";
                    naviBandNotes.Text = "notas";
                }
                else if (_language == "fr")
                {
                    MainMenuFile.Text = "       Déposer       ";
                    MainMenuOpen.Text = "       Ouvrir       ";
                    MainExportMailbox.Text = "       Exporter la boîte aux lettres       ";
                    MainExit.Text = "       Sortie       ";
                    MainHelp.Text = "       Aider       ";
                    MainAboutUs.Text = "       À propos       ";
                    submitReviewToolStripMenuItem.Text = "       Poster le commentaire       ";

                    toolStripOpen.Text = "         Ajouter le fichier         ";
                    toolStripConvert.Text = "       Convertir         ";
                    toolStripOffice365.Text = "         Bureau 365         ";
                    toolStripButton1.Text = "         Imap Gmail         ";
                    toolStripButtonBuyNow.Text = "         Acheter maintenant         ";
                    toolStripButtonActivateNow.Text = "         Activation         ";
                    toolStripExit.Text = "         Sortie         ";

                    MailFrom.Text = "Depuis :";
                    MailDate.Text = "Date :";
                    MailTo.Text = "Pour:";
                    MailCc.Text = "Cc:";

                    tabPageMailPreview.Text = "\t             Aperçu du courrier           ";

                    tabPageMailAttachment.Text = "\t          Pièces jointes            ";
                    naviBandCalendar.Text = "Calendrier";
                    naviBandJournal.Text = "Journal";
                    naviBandFolder.Text = "Dossiers";
                    naviBandMail.Text = "Courriers";
                    naviBandTask.Text = "Tâche";
                    naviBandContact.Text = "Contact";
                    naviBandNotes.Text = "Remarques";
                }
                else if (_language == "it")
                {
                    MainMenuFile.Text = "       File       ";
                    MainMenuOpen.Text = "       Aprire       ";
                    MainExportMailbox.Text = "       Esporta cassetta postale       ";
                    MainExit.Text = "       Uscita       ";
                    MainHelp.Text = "       Aiuto       ";
                    MainAboutUs.Text = "       Di       ";
                    submitReviewToolStripMenuItem.Text = "       invia recensione       ";

                    toolStripOpen.Text = "         Aggiungi file         ";
                    toolStripConvert.Text = "      Convertire         ";
                    toolStripOffice365.Text = "         Ufficio 365         ";
                    toolStripButton1.Text = "         Imappa Gmail         ";
                    toolStripButtonBuyNow.Text = "         Acquista ora         ";
                    toolStripButtonActivateNow.Text = "         Attivazione         ";
                    toolStripExit.Text = "         Uscita         ";

                    MailFrom.Text = "Da :";
                    MailDate.Text = "Data :";
                    MailTo.Text = "A:";
                    MailCc.Text = "CC:";

                    tabPageMailPreview.Text = "\t             Anteprima posta           ";

                    tabPageMailAttachment.Text = "\t          Allegati            ";
                    naviBandCalendar.Text = "Calendario";
                    naviBandJournal.Text = "rivista";
                    naviBandFolder.Text = "Cartelle";
                    naviBandMail.Text = "Mails";
                    naviBandTask.Text = "Compito";
                    naviBandContact.Text = "Contatto";
                    naviBandNotes.Text = "Appunti";
                }                
                else if (_language == "ja")
                {
                    MainMenuFile.Text = "       ファイル       ";
                    MainMenuOpen.Text = "       開ける       ";
                    MainExportMailbox.Text = "       メールボックスのエクスポート       ";
                    MainExit.Text = "       出口       ";
                    MainHelp.Text = "       ヘルプ       ";
                    MainAboutUs.Text = "       だいたい       "; 
                    submitReviewToolStripMenuItem.Text = "       レビュー送信       ";

                    toolStripOpen.Text = "         ファイルの追加         ";
                    toolStripConvert.Text = "       変換         ";
                    toolStripOffice365.Text = "         オフィス365         ";
                    toolStripButton1.Text = "         Imap Gmail         ";
                    toolStripButtonBuyNow.Text = "         今すぐ購入         ";
                    toolStripButtonActivateNow.Text = "         アクティベーション         ";
                    toolStripExit.Text = "         出口         ";

                    MailFrom.Text = "から :";
                    MailDate.Text = "日にち :";
                    MailTo.Text = "に:";
                    MailCc.Text = "CC:";

                    tabPageMailPreview.Text = "\t             メールプレビュー           ";

                    tabPageMailAttachment.Text = "\t          添付ファイル            ";
                    naviBandCalendar.Text = "カレンダー";
                    naviBandJournal.Text = "ジャーナル";
                    naviBandFolder.Text = "フォルダー";
                    naviBandMail.Text = "メール";
                    naviBandTask.Text = "タスク";
                    naviBandContact.Text = "コンタクト";
                    naviBandNotes.Text = "ノート";
                }
                else
                {
                    MainMenuFile.Text = "       File       ";
                    MainMenuOpen.Text = "       Open       ";
                    MainExportMailbox.Text = "       Export Mailbox       ";
                    MainExit.Text = "       Exit       ";
                    MainHelp.Text = "       Help       ";
                    MainAboutUs.Text = "       About       ";
                    submitReviewToolStripMenuItem.Text = "       Submit Review       ";

                    toolStripOpen.Text = "         Add File         ";
                    toolStripConvert.Text = "         Convert         ";
                    toolStripOffice365.Text = "         Office 365         ";
                    toolStripButton1.Text = "         Imap Gmail         ";
                    toolStripButtonBuyNow.Text = "         Buy Now         ";
                    toolStripButtonActivateNow.Text = "         Activation         ";
                    toolStripExit.Text = "         Exit         ";

                    MailFrom.Text = "From :";
                    MailDate.Text = "Date :";
                    MailTo.Text = "To:";
                    MailCc.Text = "Cc:";

                    tabPageMailPreview.Text = "\t             Mail Preview           ";               

                    tabPageMailAttachment.Text = "\t          Attachments            ";
                    naviBandCalendar.Text = "Calendar";
                    naviBandJournal.Text = "Journal";
                    naviBandFolder.Text = "Folders";
                    naviBandMail.Text = "Mails";
                    naviBandTask.Text = "Task";
                    naviBandContact.Text = "Contact";
                    naviBandNotes.Text = "Notes";
                }
            }
            catch
            {
            }
            // This first call sizes whatever columns the list already has; SetupColumns then
            // rebuilds the columns and sizes them again.
            ResizeListViewColumns(fastObjectListView1);
            // Both image lists use 32-bit color and 16x16 images, so attachment icons look the
            // same in small and large icon views; the icon manager fills both as the preview
            // methods add attachment files.
            _smallImageList.ColorDepth = ColorDepth.Depth32Bit;
            _largeImageList.ColorDepth = ColorDepth.Depth32Bit;
            _smallImageList.ImageSize = new Size(16, 16);
            _largeImageList.ImageSize = new Size(16, 16);
            _iconListManager = new IconListManager(_smallImageList, _largeImageList);
            listView1.SmallImageList = _smallImageList;
            listView1.LargeImageList = _largeImageList;

            SetupColumns();

            MailBoxRecovery = this;

            MaximizeBox = true;
            // Runs after relabelling, so the trial buttons are shown with their localized
            // captions.
            validate();

            // The bands are put into fixed slots 0 to 6, which sets their display order: folders,
            // mail, contacts, calendar, tasks, notes, journal. The folder band is made active.
            naviBar1.Bands[0] = naviBandFolder;
            naviBar1.Bands[1] = naviBandMail;
            naviBar1.Bands[2] = naviBandContact;
            naviBar1.Bands[3] = naviBandCalendar;
            naviBar1.Bands[4] = naviBandTask;
            naviBar1.Bands[5] = naviBandNotes;
            naviBar1.Bands[6] = naviBandJournal;

            naviBar1.ActiveBand = naviBandFolder;

            try
            {
                // Flag images are looked up beside the running assembly as a file named by the
                // language code plus ".png".
                string base_path = Assembly.GetExecutingAssembly().Location;
                base_path = Directory.GetParent(base_path).FullName;
                // Each entry is a code and a label separated by '|'; for example, "it | Italian"
                // is split and trimmed to "it", which names the file it.png.
                foreach (string entit in new string[] { "en | English", "de | German (Dutch)", "ja | 日本語 (Japanese)", "fr | Frunch", "it | Italian", "es | Spanish" })
                {
                    try
                    {
                        string code = entit.Split('|')[0];
                        code = code.Trim();
                        if (!string.IsNullOrEmpty(base_path))
                        {
                            string image_path = PathCombine(base_path, code + ".png");
                            // With a flag image, the menu item gets the image as its icon. The
                            // entry for the current language is also shown on the language button:
                            // upper-cased, with a gray background and a size of 200x29.
                            if (File.Exists(image_path))
                            {
                                var image = Image.FromFile(image_path);
                                _context_menu_strip.Items.Add(entit, image);
                                if (_language == code)
                                {
                                    buttonLang.Text = entit.ToUpper();
                                    buttonLang.Image = image;
                                    buttonLang.BackColor = Color.Gray;
                                    buttonLang.Size = new Size(200, 29);
                                }
                            }
                            else
                            {
                                // Without an image, the item is added as plain text, and the
                                // button still shows the current language's entry but with no
                                // image.
                                _context_menu_strip.Items.Add(entit);
                                if (_language == code)
                                {
                                    buttonLang.Text = entit.ToUpper();
                                    buttonLang.BackColor = Color.Gray;
                                    buttonLang.Size = new Size(200, 29);
                                }
                            }
                        }
                        else
                        {
                            // When the assembly folder cannot be found, the entries are listed as
                            // plain text and the language button keeps its designer look.
                            _context_menu_strip.Items.Add(entit);
                        }
                    }
                    catch 
                    {
                        // An entry that throws while being set up, for example on an unreadable
                        // image file, is still added as plain text.
                        _context_menu_strip.Items.Add(entit);
                    }
                }
                // The click handler is attached once, here on load; each menu entry is handled by
                // myContextMenuStrip_ItemClicked.
                _context_menu_strip.ItemClicked += new ToolStripItemClickedEventHandler(myContextMenuStrip_ItemClicked);
            }
            catch 
            {
            }
        }
        /// <summary>
        /// Rebuilds the six columns, binding each one by aspect name to the header field of the
        /// same name. ObjectListView reads those fields from each ExMailHeaderClass row. Subject is
        /// the fourth column, at index 3, which is the index that ResizeListViewColumns makes
        /// wider.
        /// </summary>
        private void SetupColumns()
        {
            fastObjectListView1.Columns.Clear();
            fastObjectListView1.Columns.Add(new OLVColumn("No", "szNo"));
            fastObjectListView1.Columns.Add(new OLVColumn("Date", "szDate"));
            fastObjectListView1.Columns.Add(new OLVColumn("From", "szFrom"));
            fastObjectListView1.Columns.Add(new OLVColumn("Subject", "szSubject"));
            fastObjectListView1.Columns.Add(new OLVColumn("Type", "szTYPE"));
            fastObjectListView1.Columns.Add(new OLVColumn("Attachment", "szATTSTAT"));
            ResizeListViewColumns(fastObjectListView1);
        }
        /// <summary>
        /// Gives the column at index 3 a width of 300 pixels and every other column 140, so the
        /// wide column is the Subject only while SetupColumns keeps its order.
        /// </summary>
        private void ResizeListViewColumns(ListView lv)
        {
            foreach (ColumnHeader column in lv.Columns)
            {
                column.Width = column.Index == 3 ? 300 : 140;
            }
        }
        /// <summary>
        /// Reads the Activation value from a Software subkey of the current user's registry hive; a
        /// missing key leaves the code null, and registry errors are swallowed. Convert.ToString
        /// turns a missing value into an empty string.
        /// </summary>
        private void validate()
        {
            string activationCode = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\meltaVia"))
                {
                    if (key != null)
                    {
                        activationCode = Convert.ToString(key.GetValue("Activation"));
                    }
                }
            }
            catch
            {
            }
            // The program holds no key to check an activation code with: it stays in trial.
            toolStripButtonBuyNow.Visible = true;
            toolStripButtonActivateNow.Visible = true;
        }
        /// <summary>
        /// Opens the language menu directly below the button: the point (0, Height) is in the
        /// button's own coordinates.
        /// </summary>
        private void buttonLang_Click(object sender, EventArgs e)
        {
            _context_menu_strip.Show(buttonLang, new Point(0, buttonLang.Height));
        }
        /// <summary>
        /// Takes the code before the '|' of the clicked entry, so "es | Spanish" becomes "es". The
        /// code is written to the configuration and the application restarts, and the next Load
        /// reads it back and relabels the form. Any exception, from writing the configuration or
        /// from restarting, shows the message asking for administrator rights and exits the
        /// application.
        /// </summary>
        private void myContextMenuStrip_ItemClicked(Object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {

                string lang = e.ClickedItem.Text;
                if (!string.IsNullOrEmpty(lang))
                {
                    _langchange = true;
                    string code = lang.Split('|')[0];
                    code = code.Trim();
                    ChangeLanguage lngchnge = new ChangeLanguage();
                    lngchnge.UpdateConfig("language", code);
                    Application.Restart();
                }
            }
            catch (Exception exp)
            {
                MessageBox.Show("Please run software as Administrator Permission \r\n" + exp.Message);
                Application.Exit();
            }
        }
        /// <summary>
        /// Returns what ResourceManager.GetString gives, which is null for a name that is not in
        /// the resources; it returns an empty string only when the lookup throws.
        /// </summary>
        private string GetRecourceValue(ResourceManager rm, string getdata)
        {
            string str = "";
            try
            {
                str = rm.GetString(getdata);
            }
            catch
            {
            }
            return str;
        }
        /// <summary>
        /// Creates or truncates the file and writes the whole array to it. It returns true on
        /// success, and false when the array is null or writing throws. The exception is only
        /// written to the console, so callers learn of a failure only from the result.
        /// </summary>
        private bool ByteArrayToFile(string _FileName, byte[] _ByteArray)
        {
            try
            {
                if (_ByteArray != null)
                {
                    // Open file for writing
                    using (System.IO.FileStream _FileStream = new System.IO.FileStream(_FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        // Writes a block of bytes to this stream using data from a byte array.
                        _FileStream.Write(_ByteArray, 0, _ByteArray.Length);

                        // close file stream
                        _FileStream.Close();
                    }

                    return true;
                }
            }
            catch (Exception _Exception)
            {
                Console.WriteLine("Exception caught in process: {0}", _Exception.ToString());
            }
            // error occured, return false
            return false;
        }
        /// <summary>
        /// Only the OST and PST recovery types are previewed here, and for them the selected row is
        /// cast to ExMailHeaderClass. Other types do nothing, and a cleared selection is ignored.
        /// </summary>
        private void fastObjectListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            object data = fastObjectListView1.SelectedObject;
            if (data == null)
            {
                return;
            }
            if (FileRecoveryType == "OST" || FileRecoveryType == "PST" )
            {
                ExMailHeaderClass tempobj = (ExMailHeaderClass)data;
                OSTPSTMailView(tempobj);
            }
        }  
        /// <summary>
        /// Reopens the .msg file that loading saved at cPath. The From, Subject and Date boxes are
        /// filled from the cached header, while To and Cc are built from the message's recipients.
        /// Each attachment is written to EDBTempPath and listed with its file icon. The body is
        /// written to a temporary HTML or text file, which the web browser control then shows. Any
        /// failure leaves the panes as far as they had been filled.
        /// </summary>
        private void OSTPSTMailView(ExMailHeaderClass tempobj)
        {
            if (tempobj != null)
            {
                try
                {
                    Aspose.Email.Mapi.MapiMessage _msg = Aspose.Email.Mapi.MapiMessage.FromFile(tempobj.cPath);
                    miritia.PDFCreator _pdfCreator = new miritia.PDFCreator();
                    textBoxszFrom.Text = tempobj.szFrom;
                    textBoxszSubject.Text = tempobj.szSubject;
                    textBoxszDate.Text = tempobj.szDate;
                    textBoxszTo.Text = _pdfCreator.GetReciepent(_msg, Aspose.Email.Mapi.MapiRecipientType.MAPI_TO);
                    textBoxszCc.Text = _pdfCreator.GetReciepent(_msg, Aspose.Email.Mapi.MapiRecipientType.MAPI_CC);
                    // The attachment list is cleared before refilling, so rows from the previously
                    // selected message do not remain.
                    listView1.Items.Clear();
                    string filehtml = "";
                    try
                    {
                        foreach (Aspose.Email.Mapi.MapiAttachment attachment in _msg.Attachments)
                        {
                            // EDBTempPath is joined by plain concatenation, so it must end with a
                            // separator. GetFileName keeps only the last part of the attachment
                            // name, so a name such as "..\x\a.pdf" is written as a.pdf. Two
                            // attachments with the same name overwrite one another.
                            String file = EDBTempPath + Path.GetFileName(attachment.FileName);
                            ByteArrayToFile(file, attachment.BinaryData);
                            try
                            {
                                // The icon comes from the file just written, so listing depends on
                                // that write having succeeded.
                                listView1.Items.Add(attachment.FileName, _iconListManager.AddFileIcon(file));
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // An empty HTML body counts as missing, and the message then falls back to
                        // its plain body converted from RTF.
                        if (!string.IsNullOrEmpty(_msg.BodyHtml))
                        {
                            filehtml = EDBTempPath + "body.html";
                            if (File.Exists(filehtml)) File.Delete(filehtml);
                            using (StreamWriter writer = new StreamWriter(filehtml, false, Encoding.UTF8))
                            {
                                // The leading marker comment makes the browser control load the
                                // local page in the Internet zone rather than the local machine
                                // zone.
                                writer.Write("<!-- saved from url=(0014)about:internet -->" + Environment.NewLine);
                                writer.Write(_msg.BodyHtml);
                                writer.Close();
                            }
                        }
                        else
                        {
                            filehtml = EDBTempPath + "body.txt";
                            if (File.Exists(filehtml)) File.Delete(filehtml);
                            using (StreamWriter writer = new StreamWriter(filehtml, false, Encoding.UTF8))
                            {
                                // A null body is passed as an empty string, which yields an empty
                                // text file, so the browser still replaces the previous preview.
                                writer.Write(ConvertRTF2TEXT(_msg.Body ?? ""));
                                writer.Close();
                            }
                        }
                        // new Uri needs an absolute path here; with a relative EDBTempPath it
                        // throws, the error is swallowed and the browser keeps its previous page.
                        if (filehtml != "" && File.Exists(filehtml)) webBrowser1.Url = new Uri(filehtml);
                    }
                    catch (Exception)
                    {
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Uses the header's no value as an index into both tempEMLMessageHeaderList and the
        /// current folder's MBOXMessageList, so both lists must hold the same messages in the same
        /// order. An index out of range is swallowed and the panes stay as they were.
        /// </summary>
        private void EMLMailPreView(clsMessageHeader tempobj)
        {
            if (tempobj != null)
            {
                try
                {
                    int no = tempobj.no;
                    clsMessageHeader _header = tempEMLMessageHeaderList[no];
                    var _msg = currentFolderInfo.MBOXMessageList[no];
                    textBoxszFrom.Text = _header.szFrom;
                    textBoxszSubject.Text = _header.szSubject;
                    textBoxszDate.Text = _header.szDate;
                    textBoxszTo.Text = _header.szTO;
                    textBoxszCc.Text = _header.szCC;
                    listView1.Items.Clear();
                    string filehtml = "";
                    try
                    {
                        listView1.Items.Clear();
                        // Attachments that have neither a disposition file name nor a content type
                        // name are skipped entirely and never listed.
                        for (int j = 0; j < _msg.Attachments.Length; j++)
                        {
                            if (_msg.Attachments[j].ContentDisposition_FileName != null || _msg.Attachments[j].ContentType_Name != null)
                            {
                                string filename = "";
                                if (_msg.Attachments[j].ContentDisposition_FileName != null)
                                {
                                    filename = _msg.Attachments[j].ContentDisposition_FileName.ToString();
                                }
                                // The content type name is used when there is no disposition file
                                // name or when it is an empty string.
                                if (filename == "" && _msg.Attachments[j].ContentType_Name != null)
                                {
                                    filename = _msg.Attachments[j].ContentType_Name;
                                }
                                // Tab characters are removed from the name before it is used to
                                // build the temporary path.
                                filename = filename.Replace("\t", "");
                                String file = EDBTempPath + Path.GetFileName(filename);
                                // ByteArrayToFile catches its own errors. So the fallback to
                                // DataEncoded runs only when reading the Data property throws, not
                                // when writing the file fails.
                                try
                                {
                                    if (_msg.Attachments[j].Data != null)
                                    {
                                        ByteArrayToFile(file, _msg.Attachments[j].Data);
                                    }
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        if (_msg.Attachments[j].DataEncoded != null)
                                        {
                                            ByteArrayToFile(file, _msg.Attachments[j].DataEncoded);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                try
                                {
                                    // The item is listed even when no data could be written; the
                                    // icon lookup then works on a file that may not exist, and its
                                    // errors are swallowed.
                                    listView1.Items.Add(filename, _iconListManager.AddFileIcon(file));
                                }
                                catch (Exception )
                                {
                                }
                            }
                        }
                        // The body is chosen in this order: HTML body, then plain text body, then
                        // the raw data of every MIME entity joined together.
                        if (_msg.BodyHtml != null)
                        {
                            filehtml = EDBTempPath + "body.html";
                            if (File.Exists(filehtml)) File.Delete(filehtml);
                            using (StreamWriter writer = new StreamWriter(filehtml, false, Encoding.UTF8))
                            {
                                writer.Write("<!-- saved from url=(0014)about:internet -->" + Environment.NewLine);
                                writer.Write(_msg.BodyHtml.ToString());
                                writer.Close();
                            }
                        }
                        else if (_msg.BodyText != null)
                        {
                            filehtml = EDBTempPath + "body.txt";
                            if (File.Exists(filehtml)) File.Delete(filehtml);
                            using (StreamWriter writer = new StreamWriter(filehtml, false, Encoding.UTF8))
                            {
                                writer.Write(_msg.BodyText.ToString());
                                writer.Close();
                            }
                        }
                        else
                        {
                            // The file is deleted first because the entity data below is appended;
                            // without the delete, a later preview would add to the previous
                            // message's body.
                            filehtml = EDBTempPath + "body.txt";
                            if (File.Exists(filehtml)) File.Delete(filehtml);
                            // Entity data is appended as raw bytes in entity order, and entities
                            // with null data are skipped. With no entities at all, an empty file
                            // is written so the browser still shows a blank page.
                            int counter = _msg.MimeEntities.Length;
                            if (counter > 0)
                            {
                                for (int i = 0; i < counter; i++)
                                {
                                    MimeEntity entity = _msg.MimeEntities[i];
                                    if (entity.Data != null)
                                    {
                                        byte[] data = entity.Data;
                                        using (FileStream stream = new FileStream(filehtml, FileMode.Append, FileAccess.Write))
                                        {
                                            stream.Write(data, 0, data.Length);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                using (StreamWriter writer = new StreamWriter(filehtml, false, Encoding.UTF8))
                                {
                                    writer.Write("");
                                    writer.Close();
                                }
                            }
                        }
                        // Shows whichever body file was written; a failure before this point
                        // leaves the browser on the previous message.
                        if( filehtml !="" && File.Exists(filehtml)) webBrowser1.Url = new Uri(filehtml);
                    }
                    catch (Exception )
                    {
                    }
                }
                catch 
                {
                }
            }
        }
    }
}
