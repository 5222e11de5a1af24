/*
 * Loads Outlook data files chosen by the user into category tree views and matching folder lists.
 * The open handler adds each new path to a shared source list and clears the trees and
 * per-category lists. It then runs the scan on a thread-pool thread while a modal progress window
 * waits on the UI thread. For each source the worker calls StartOSTPSTScaningProcess, then builds
 * six trees: one holds mail, meaning every folder not of the other five kinds. Each tree is built
 * by splitting folder paths on backslashes and nesting nodes by an accumulated key. Control work
 * is marshalled through MailFrom.Invoke, and progress goes to a shared callback that is ended and
 * cleared when the scan finishes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Guifreaks.NavigationBar;
using Aspose.Email;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using Microsoft.Win32;
using Aspose.Email.Storage.Pst;
using Parallel = System.Threading.Tasks.Parallel;
using BrightIdeasSoftware;
using PstFolderInfo = Aspose.Email.Storage.Pst.FolderInfo;
namespace meltaVia;

public partial class meltaVia : Form
{
    /// <summary>
    /// Every file opened in this form, one entry per distinct FilePath. It is never cleared here,
    /// so each new open rescans all earlier files along with the new ones.
    /// </summary>
    private List<sourceFileList> sourceFileListData = new List<sourceFileList>();
    /// <summary>
    /// Points at the folder list of the source now being placed in a tree. PopulateTreeView
    /// reassigns it for every file and category, so it only has meaning during that call.
    /// </summary>
    private List<clsFolderList> FolderList = new List<clsFolderList>();
    /// <summary>
    /// Per-category folder records filled by PopulateTreeView. OpenSourceFiles clears all six
    /// before a rescan, so they hold only folders from the latest scan, across every source.
    /// </summary>
    private List<clsFolderList> FolderListMail = new List<clsFolderList>();
    private List<clsFolderList> FolderListContact = new List<clsFolderList>();
    private List<clsFolderList> FolderListCalendar = new List<clsFolderList>();
    private List<clsFolderList> FolderListTask = new List<clsFolderList>();
    private List<clsFolderList> FolderListNotes = new List<clsFolderList>();
    private List<clsFolderList> FolderListJournal = new List<clsFolderList>();
    /// <summary>
    /// Progress sink for the running scan, taken from the state object given to bw_DoWork. It is
    /// set back to null when the scan ends, and PopulateTreeView checks for null before each use.
    /// </summary>
    private IProgressCallback callback;
    /// <summary>
    /// True while bw_DoWork runs. PopulateTreeView adds nothing unless it is set.
    /// </summary>
    private bool scanningProcess;
    private bool abortProcess;
    /// <summary>
    /// Two-letter code that chooses the progress text. de, es, fr, it and ja each have their own
    /// strings, and any other value gets English.
    /// </summary>
    private string _language = "en";
    private bool _langchange;
    /// <summary>
    /// File path of the source now being placed in a tree. PopulateTreeView removes it from each
    /// folder path to get the path shown inside the file.
    /// </summary>
    private string OSTFilePath = "";
    private string filename = "";
    private string foldername = "";
    private string SelectedFolder = "";
    private string folderClass = "";
    private clsFolderList currentFolderInfo;
    private List<ExMailHeaderClass> tempMessageHeaderList = new List<ExMailHeaderClass>();
    private List<Aspose.Email.Mapi.MapiMessage> tempMessageList = new List<Aspose.Email.Mapi.MapiMessage>();
    private List<clsMessageHeader> tempEMLMessageHeaderList = new List<clsMessageHeader>();
    private PersonalStorage personalStorage;
    private string messagePath = "";
    /// <summary>
    /// Folder named meltaVia under the user's temp directory. It ends with a directory separator so
    /// a file name can be appended directly.
    /// </summary>
    private string EDBTempPath = Path.Combine(Path.GetTempPath(), "meltaVia") + Path.DirectorySeparatorChar;
    /// <summary>
    /// Set to OST or PST from the extension of each file in an open batch, so the last file
    /// decides. Any extension other than .ost, in any letter case, counts as PST.
    /// </summary>
    private string FileRecoveryType = "";
    private System.ComponentModel.BackgroundWorker bwscanning;
    private ImageList _smallImageList = new ImageList();
    private ImageList _largeImageList = new ImageList();
    private IconListManager _iconListManager;
    public static meltaVia MailBoxRecovery;

    public meltaVia()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Lets the user pick one or more .pst or .ost files, or any file through the second filter,
    /// and passes all chosen paths on. Cancelling the dialog does nothing.
    /// </summary>
    private void toolStripOpen_Click(object sender, EventArgs e)
    {
        using (OpenFileDialog openFileDialog = new OpenFileDialog())
        {
            openFileDialog.Filter = "Outlook Data File (*.pst;*.ost)|*.pst;*.ost|All files (*.*)|*.*";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                OpenSourceFiles(openFileDialog.FileNames);
            }
        }
    }
    /// <summary>
    /// Starts a full rescan. It records new paths, empties every category tree, folder list and the
    /// message list, then runs bw_DoWork on a pool thread while the progress window is shown
    /// modally. This call returns only after that window closes.
    /// </summary>
    private void OpenSourceFiles(string[] fileNames)
    {
        foreach (string file in fileNames)
        {
            // A path already in the list is not added again, so choosing the same file twice never
            // scans it twice in one pass. It is still rescanned with the rest of the list.
            if (!sourceFileListData.Exists(source => source.FilePath == file))
            {
                sourceFileList oFileList = new sourceFileList();
                oFileList.FilePath = file;
                sourceFileListData.Add(oFileList);
            }
            // Evaluated for every file, so with a mixed selection only the last file's extension
            // decides. The extension is lower-cased first, so .OST also gives OST.
            FileRecoveryType = Path.GetExtension(file).ToLower() == ".ost" ? "OST" : "PST";
        }
        // Trees and category lists are emptied before the worker starts because bw_DoWork rebuilds
        // them from every source in sourceFileListData, not only the new ones.
        foreach (TreeView treeView in new TreeView[] { treeView1, treeViewMails, treeViewContact, treeViewCalendar, treeViewTask, treeViewNotes, treeViewJournal })
        {
            treeView.Nodes.Clear();
        }
        foreach (List<clsFolderList> folderList in new List<clsFolderList>[] { FolderListMail, FolderListContact, FolderListCalendar, FolderListTask, FolderListNotes, FolderListJournal })
        {
            folderList.Clear();
        }
        // Clears the message list so items from the previous scan do not stay on screen during the
        // rescan.
        fastObjectListView1.ClearObjects();
        ProgressWindow oProgressW = new ProgressWindow();
        oProgressW.Text = "Scanning";
        // The progress window is the work-item state. bw_DoWork reads it as IProgressCallback, so
        // SetText, StepTo and End reach the window only if it implements that interface.
        ThreadPool.QueueUserWorkItem(new WaitCallback(bw_DoWork), oProgressW);
        // Blocks this handler on the modal window while the pool thread works. bw_DoWork calls
        // callback.End once the trees are finished or the outer block fails.
        oProgressW.ShowDialog();
    }
    /// <summary>
    /// Runs on a thread-pool thread. It freezes the trees, passes each source to
    /// StartOSTPSTScaningProcess, and builds its six category trees. Then, on the UI thread, it
    /// checks, expands and selects the roots, ends the updates, and finally ends and clears the
    /// progress callback.
    /// </summary>
    private void bw_DoWork(object status)
	{
		// Must be set before any tree is built, because PopulateTreeView ignores calls while it is
		// false.
		scanningProcess = true;
		// The as cast gives null instead of throwing when the state object does not implement
		// IProgressCallback.
		callback = status as IProgressCallback;
		// From a pool thread InvokeRequired is normally true, so the control calls are marshalled
		// to the UI thread. The else branch handles a call that is already on that thread.
		if (MailFrom.InvokeRequired)
		{
			MailFrom.Invoke(new MethodInvoker(delegate
			{
				try
                {
                    // Hides the list and suspends repainting of every tree, so the many node
                    // additions that follow do not redraw each time. Each BeginUpdate is matched
                    // by an EndUpdate after the scan, and any exception here is swallowed.
                    fastObjectListView1.Visible = false;
					treeViewContact.BeginUpdate();
					treeViewCalendar.BeginUpdate();
					treeViewTask.BeginUpdate();
					treeViewNotes.BeginUpdate();
					treeViewJournal.BeginUpdate();
                    treeViewMails.BeginUpdate();
                    treeView1.BeginUpdate();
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
                fastObjectListView1.Visible = false;
                treeViewContact.BeginUpdate();
                treeViewCalendar.BeginUpdate();
                treeViewTask.BeginUpdate();
                treeViewNotes.BeginUpdate();
                treeViewJournal.BeginUpdate();
                treeViewMails.BeginUpdate();
                treeView1.BeginUpdate();
            }
            catch
			{
			}
		}
        try {
            // Sources are handled in the order they were added. An exception for one file is shown
            // in a message box, and the loop moves on to the next file.
            foreach (sourceFileList row in sourceFileListData)
            {
                try
                {
                    // For each source this runs first, and then the six PopulateTreeView calls
                    // read row.FolderList. Each call adds one root for this file to its own tree,
                    // so with two sources every tree ends with two roots.
                    StartOSTPSTScaningProcess(row);
                    // All is the mail tree: it takes every folder whose class is not contact,
                    // appointment, stickynote, task or journal.
                    PopulateTreeView("All", treeViewMails, row);
                    PopulateTreeView("contact", treeViewContact, row);
                    PopulateTreeView("calendar", treeViewCalendar, row);
                    PopulateTreeView("task", treeViewTask, row);
                    PopulateTreeView("notes", treeViewNotes, row);
                    PopulateTreeView("journal", treeViewJournal, row);
                }
                catch (Exception exp) { MessageBox.Show(exp.Message); }
            }
            // After all sources are done, the progress text switches to the tree-loading message,
            // and each tree's roots are finished on the UI thread.
            if (MailFrom.InvokeRequired)
            {
                MailFrom.Invoke(new MethodInvoker(delegate
                {
                    try
                    {
                        fastObjectListView1.Visible = true;
                        // Chooses the message by _language. Any code other than de, es, fr, it or
                        // ja falls through to the English text.
                        if (_language == "de")
                        {
                            callback.SetText("Een ogenblik geduld met het laden van de mappenboom");
                        }
                        else if (_language == "es")
                        {
                            callback.SetText("Espere cargando el árbol de carpetas");
                        }
                        else if (_language == "fr")
                        {
                            callback.SetText("Veuillez patienter lors du chargement de l'arborescence des dossiers");
                        }
                        else if (_language == "it")
                        {
                            callback.SetText("Attendere il caricamento dell'albero delle cartelle");
                        }
                        else if (_language == "ja")
                        {
                            callback.SetText("フォルダー ツリーの読み込みをお待ちください");
                        }
                        else
                        {
                            callback.SetText("Please wait loading folder tree");
                        }

                        // Each root, one per source file, is checked and fully expanded.
                        // SelectedNode is reassigned on every pass, so the last file's root ends
                        // up selected.
                        foreach (TreeNode roots in treeView1.Nodes)
                        {
                            roots.Checked = true;
                            roots.ExpandAll();
                            treeView1.SelectedNode = roots;
                        }
                        // Closes the BeginUpdate made at the start of bw_DoWork so this tree
                        // repaints with all its nodes.
                        treeView1.EndUpdate();

                        // The same check, expand and select steps are repeated for each category
                        // tree in turn.
                        foreach (TreeNode roots in treeViewMails.Nodes)
                        {
                            roots.Checked = true;
                            roots.ExpandAll();
                            treeViewMails.SelectedNode = roots;
                        }

                        foreach (TreeNode roots in treeViewContact.Nodes)
                        {
                            roots.Checked = true;
                            roots.ExpandAll();
                            treeViewContact.SelectedNode = roots;
                        }

                        foreach (TreeNode roots in treeViewNotes.Nodes)
                        {
                            roots.Checked = true;
                            roots.ExpandAll();
                            treeViewNotes.SelectedNode = roots;
                        }

                        foreach (TreeNode roots in treeViewTask.Nodes)
                        {
                            roots.Checked = true;
                            roots.ExpandAll();
                            treeViewTask.SelectedNode = roots;
                        }

                        foreach (TreeNode roots in treeViewJournal.Nodes)
                        {
                            roots.Checked = true;
                            roots.ExpandAll();
                            treeViewJournal.SelectedNode = roots;
                        }

                        foreach (TreeNode roots in treeViewCalendar.Nodes)
                        {
                            roots.Checked = true;
                            roots.ExpandAll();
                            treeViewCalendar.SelectedNode = roots;
                        }
                        // Ends the remaining update blocks opened at the start of the scan. These
                        // trees do not repaint until these calls run.
                        treeViewContact.EndUpdate();
                        treeViewCalendar.EndUpdate();
                        treeViewTask.EndUpdate();
                        treeViewNotes.EndUpdate();
                        treeViewJournal.EndUpdate();
                        treeViewMails.EndUpdate();
                    }
                    catch
                    {
                    }
                }));
            }
            else
            {
                // Same finishing steps when already on the UI thread, except that roots are opened
                // only one level with Expand rather than ExpandAll.
                try
                {
                    fastObjectListView1.Visible = true;
                    if (_language == "de")
                    {
                        callback.SetText("Een ogenblik geduld met het laden van de mappenboom");
                    }
                    else if (_language == "es")
                    {
                        callback.SetText("Espere cargando el árbol de carpetas");
                    }
                    else if (_language == "fr")
                    {
                        callback.SetText("Veuillez patienter lors du chargement de l'arborescence des dossiers");
                    }
                    else if (_language == "it")
                    {
                        callback.SetText("Attendere il caricamento dell'albero delle cartelle");
                    }
                    else if (_language == "ja")
                    {
                        callback.SetText("フォルダー ツリーの読み込みをお待ちください");
                    }
                    else
                    {
                        callback.SetText("Please wait loading folder tree");
                    }
                    foreach (TreeNode roots in treeView1.Nodes)
                    {
                        roots.Checked = true;
                        roots.Expand();
                        treeView1.SelectedNode = roots;
                    }
                    treeView1.EndUpdate();

                    foreach (TreeNode roots in treeViewMails.Nodes)
                    {
                        roots.Checked = true;
                        roots.Expand();
                        treeViewMails.SelectedNode = roots;
                    }

                    foreach (TreeNode roots in treeViewContact.Nodes)
                    {
                        roots.Checked = true;
                        roots.Expand();
                        treeViewContact.SelectedNode = roots;
                    }

                    foreach (TreeNode roots in treeViewNotes.Nodes)
                    {
                        roots.Checked = true;
                        roots.Expand();
                        treeViewNotes.SelectedNode = roots;
                    }

                    foreach (TreeNode roots in treeViewTask.Nodes)
                    {
                        roots.Checked = true;
                        roots.Expand();
                        treeViewTask.SelectedNode = roots;
                    }

                    foreach (TreeNode roots in treeViewJournal.Nodes)
                    {
                        roots.Checked = true;
                        roots.Expand();
                        treeViewJournal.SelectedNode = roots;
                    }

                    foreach (TreeNode roots in treeViewCalendar.Nodes)
                    {
                        roots.Checked = true;
                        roots.Expand();
                        treeViewCalendar.SelectedNode = roots;
                    }
                    treeViewContact.EndUpdate();
                    treeViewCalendar.EndUpdate();
                    treeViewTask.EndUpdate();
                    treeViewNotes.EndUpdate();
                    treeViewJournal.EndUpdate();
                    treeViewMails.EndUpdate();
                }
                catch
                {
                }
            }

            // Ends the progress display and drops the reference. Any later PopulateTreeView call
            // sees a null callback and skips progress reporting.
            callback.End();
            callback = null;
        }
        catch
        {
            // If the outer block throws, the progress callback is still ended and cleared, so the
            // modal window gets its End call on failure too.
            callback.End();
            callback = null;
        }
		// Cleared last, after the callback is ended, so PopulateTreeView rejects calls from this
		// point on.
		scanningProcess = false;
	}
	/// <summary>
	/// Adds one root node, labelled with the source file path, to treeView. Under it, it nests
	/// every folder of that file whose container class matches FolderCls, and adds each matched
	/// folder to that category's list. From a pool thread the whole body runs on the UI thread
	/// through Invoke. The second copy below does the same work directly, with a 50 ms pause per
	/// folder.
	/// </summary>
	private void PopulateTreeView(string FolderCls, TreeView treeView, sourceFileList folList)
	{
		if (MailFrom.InvokeRequired)
		{
			MailFrom.Invoke(new MethodInvoker(delegate
			{
				// Checked again inside the delegate, so nothing is added once the scan flag is
				// cleared or the source is null.
				if (scanningProcess && folList != null)
				{
					try
					{
						// Shared fields are overwritten on every call. OSTFilePath becomes the
						// prefix removed from folder paths below.
						OSTFilePath = folList.FilePath;
						FolderList = folList.FolderList;
						// The file root is added once per call, even when the file has no folder
						// list. Each of the six trees therefore gets its own root for every
						// source.
						TreeNode treeNode = treeView.Nodes.Add(OSTFilePath);
						// Folder paths are split on backslash, and every node key built from the
						// segments also ends with one.
						char sep = '\\';
						if (FolderList != null)
						{
							int c = 0;
							try
							{
								if (callback != null)
								{
									// The range is 0 to Count, and StepTo receives c before it is
									// incremented. For 10 folders the steps run 0 through 9.
									callback.Begin(0, FolderList.Count);
								}
							}
							catch
							{
							}
							foreach (clsFolderList folder in FolderList)
							{
								try
								{
									if (callback != null)
									{
										if (_language == "de")
										{
											// Shows the folder path with every occurrence of the
											// file path removed, so only the path inside the file
											// is displayed.
											callback.SetText("Even geduld a.u.b. - Maak mappenboom [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
										}
										else if (_language == "es")
										{
											callback.SetText("Por favor espere - Crear árbol de carpetas [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
										}
										else if (_language == "fr")
										{
											callback.SetText("Veuillez patienter - Construire l'arborescence des dossiers [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
										}
										else if (_language == "it")
										{
											callback.SetText("Attendere - Crea albero delle cartelle [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
										}
										else if (_language == "ja")
										{
											callback.SetText("お待ちください - フォルダーツリーを作成します [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
										}
										else
										{
											callback.SetText("Please wait - Build Folder Tree [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
										}
                                        callback.StepTo(c);
										c++;
									}
								}
								catch
								{
								}
								try
								{
									// Mail takes every folder whose lower-cased container class
									// contains none of contact, appointment, stickynote, task or
									// journal. A null class throws in this test, and the
									// surrounding catch skips the folder.
									if (FolderCls == "All")
									{
										string parentkey = "";
										TreeNode nodeFinal = null;
										string pF = folder.FullPath;
										if (pF != null && !folder.folderInfo.ContainerClass.ToLower().Contains("contact") && !folder.folderInfo.ContainerClass.ToLower().Contains("appointment") && !folder.folderInfo.ContainerClass.ToLower().Contains("stickynote") && !folder.folderInfo.ContainerClass.ToLower().Contains("task") && !folder.folderInfo.ContainerClass.ToLower().Contains("journal"))
										{
											try
											{
												// flR refers to the folder entry being placed. Its
												// FullPath is written back before pF is trimmed, so
												// the stored path keeps the file prefix.
												clsFolderList flR = folder;
												flR.FullPath = pF;
												pF = pF.Replace(OSTFilePath, "");
												// Empty segments, such as the one before a leading
												// backslash, are skipped below.
												string[] subpaths = pF.Split(sep);
												foreach (string pathFolder in subpaths)
												{
													try
													{
														if (pathFolder != "")
														{
															try
															{
																// parentkey grows one segment at a time and becomes
																// the node's Name. For Top\Inbox\Sub it goes Top\,
																// then Top\Inbox\, then Top\Inbox\Sub\, so each key
																// names a whole path, not just a folder name.
																parentkey = parentkey + pathFolder + sep.ToString();
																int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
																// Searches the whole subtree under this file's root
																// by key, so a folder added by an earlier entry is
																// reused instead of duplicated. Roots for other
																// files are not searched.
																TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
																if (childNode.Length == 0)
																{
																	// nodeFinal is null only while no segment of this
																	// path exists yet, so the first new segment goes
																	// directly under the file root. Example: once
																	// Top\Inbox exists, the path Top\Inbox\Sub finds
																	// Top\ and Top\Inbox\, then adds Top\Inbox\Sub\
																	// under Inbox.
																	if (nodeFinal == null)
																	{
																		nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																		// Rebinds the folder record to the new node when its
																		// stored node has the same full path. This check
																		// runs only when a node is created, not when one is
																		// reused. If flR.TreeNode is null the comparison
																		// throws, and the catch skips only the rebinding.
																		// nodeFinal already points at the new node, so
																		// nesting continues.
																		if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																		{
																			flR.TreeNode = nodeFinal;
																		}
																	}
																	else
																	{
																		nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																		if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																		{
																			flR.TreeNode = nodeFinal;
																		}
																	}
																}
																else
																{
																	// An existing node becomes the parent for the next
																	// segment.
																	nodeFinal = childNode[0];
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
												// The folder is listed after its whole path has been
												// walked, even if some segments failed inside their
												// own catch blocks.
												FolderListMail.Add(flR);
											}
											catch
											{
											}
										}
									}
									else if (FolderCls == "contact")
									{
										string parentkey = "";
										TreeNode nodeFinal = null;
										string pF = folder.FullPath;
										if (pF != null)
										{
											try
											{
												// Contact folders are those whose lower-cased class
												// contains contact. A null class throws inside this
												// try, and the folder is skipped. The path walk
												// below works the same as for mail.
												if (folder.folderInfo.ContainerClass.ToLower().Contains("contact"))
												{
													try
													{
														clsFolderList flR = folder;
														flR.FullPath = pF;
														pF = pF.Replace(OSTFilePath, "");
														string[] subpaths = pF.Split(sep);
														foreach (string pathFolder in subpaths)
														{
															if (pathFolder != "")
															{
																try
																{
																	parentkey = parentkey + pathFolder + sep.ToString();
																	int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
																	TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
																	if (childNode.Length == 0)
																	{
																		if (nodeFinal == null)
																		{
																			nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																		else
																		{
																			nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																	}
																	else
																	{
																		nodeFinal = childNode[0];
																	}
																}
																catch
																{
																}
															}
														}
														// Collected across all sources in source order,
														// since OpenSourceFiles clears the list only once
														// before the scan.
														FolderListContact.Add(flR);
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
									else if (FolderCls == "calendar")
									{
										string parentkey = "";
										TreeNode nodeFinal = null;
										string pF = folder.FullPath;
										if (pF != null)
										{
											try
											{
												// Calendar folders are matched by the word
												// appointment in the container class.
												if (folder.folderInfo.ContainerClass.ToLower().Contains("appointment"))
												{
													try
													{
														clsFolderList flR = folder;
														flR.FullPath = pF;
														pF = pF.Replace(OSTFilePath, "");
														string[] subpaths = pF.Split(sep);
														foreach (string pathFolder in subpaths)
														{
															if (pathFolder != "")
															{
																try
																{
																	parentkey = parentkey + pathFolder + sep.ToString();
																	int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
																	TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
																	if (childNode.Length == 0)
																	{
																		if (nodeFinal == null)
																		{
																			nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																		else
																		{
																			nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																	}
																	else
																	{
																		nodeFinal = childNode[0];
																	}
																}
																catch
																{
																}
															}
														}
														// Added after its path walk, just like the other
														// categories.
														FolderListCalendar.Add(flR);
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
									else if (FolderCls == "notes")
									{
										string parentkey = "";
										TreeNode nodeFinal = null;
										string pF = folder.FullPath;
										if (pF != null)
										{
											try
											{
												// Notes are matched by stickynote in the lower-cased
												// container class.
												if (folder.folderInfo.ContainerClass.ToLower().Contains("stickynote"))
												{
													try
													{
														clsFolderList flR = folder;
														flR.FullPath = pF;
														pF = pF.Replace(OSTFilePath, "");
														string[] subpaths = pF.Split(sep);
														foreach (string pathFolder in subpaths)
														{
															try
															{
																if (pathFolder != "")
																{
																	parentkey = parentkey + pathFolder + sep.ToString();
																	int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
																	TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
																	if (childNode.Length == 0)
																	{
																		if (nodeFinal == null)
																		{
																			nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																		else
																		{
																			nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																	}
																	else
																	{
																		nodeFinal = childNode[0];
																	}
																}
															}
															catch
															{
															}
														}
														FolderListNotes.Add(flR);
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
									else if (FolderCls == "task")
									{
										string parentkey = "";
										TreeNode nodeFinal = null;
										string pF = folder.FullPath;
										if (pF != null)
										{
											try
											{
												// Task folders are matched by task anywhere in the
												// lower-cased class.
												if (folder.folderInfo.ContainerClass.ToLower().Contains("task"))
												{
													try
													{
														clsFolderList flR = folder;
														flR.FullPath = pF;
														pF = pF.Replace(OSTFilePath, "");
														string[] subpaths = pF.Split(sep);
														foreach (string pathFolder in subpaths)
														{
															if (pathFolder != "")
															{
																try
																{
																	parentkey = parentkey + pathFolder + sep.ToString();
																	int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
																	TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
																	if (childNode.Length == 0)
																	{
																		if (nodeFinal == null)
																		{
																			nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																		else
																		{
																			nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																			if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																			{
																				flR.TreeNode = nodeFinal;
																			}
																		}
																	}
																	else
																	{
																		nodeFinal = childNode[0];
																	}
																}
																catch
																{
																}
															}
														}
														FolderListTask.Add(flR);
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
									else
									{
										// Any FolderCls other than the six known values skips
										// every folder, leaving only the file root in the tree.
										if (!(FolderCls == "journal"))
										{
											continue;
										}
										string parentkey = "";
										TreeNode nodeFinal = null;
										string pF = folder.FullPath;
										if (pF == null)
										{
											continue;
										}
										try
										{
											// Journal folders are matched by journal in the class.
											// The continue statements here have the same effect as
											// leaving the other branches normally.
											if (!folder.folderInfo.ContainerClass.ToLower().Contains("journal"))
											{
												continue;
											}
											try
											{
												clsFolderList flR = folder;
												flR.FullPath = pF;
												pF = pF.Replace(OSTFilePath, "");
												string[] subpaths = pF.Split(sep);
												foreach (string pathFolder in subpaths)
												{
													if (pathFolder != "")
													{
														try
														{
															parentkey = parentkey + pathFolder + sep.ToString();
															int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
															TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
															if (childNode.Length == 0)
															{
																if (nodeFinal == null)
																{
																	nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																	if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																	{
																		flR.TreeNode = nodeFinal;
																	}
																}
																else
																{
																	nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
																	if (flR.TreeNode.FullPath == nodeFinal.FullPath)
																	{
																		flR.TreeNode = nodeFinal;
																	}
																}
															}
															else
															{
																nodeFinal = childNode[0];
															}
														}
														catch
														{
														}
													}
												}
												FolderListJournal.Add(flR);
												continue;
											}
											catch
											{
												continue;
											}
										}
										catch
										{
											continue;
										}
									}
								}
								catch
								{
								}
							}
						}
					}
					catch (Exception exp)
					{
						// An exception outside the per-folder catches, for example while adding
						// the root node, is shown to the user and ends this call.
						MessageBox.Show(exp.Message);
					}
				}
			}));
			// Invoke waits for the delegate to finish, so when this returns the tree for this file
			// is complete.
			return;
		}
		// Runs when the call is already on the UI thread, with the same guard used inside the
		// delegate.
		if (!scanningProcess || folList == null)
		{
			return;
		}
		try
		{
			OSTFilePath = folList.FilePath;
			FolderList = folList.FolderList;
			TreeNode treeNode = treeView.Nodes.Add(OSTFilePath);
			char sep = '\\';
			if (FolderList == null)
			{
				// Without a folder list the file root stays in the tree with no children.
				return;
			}
			int c = 0;
			try
			{
				if (callback != null)
				{
					callback.Begin(0, FolderList.Count);
				}
			}
			catch
			{
			}
			foreach (clsFolderList folder in FolderList)
			{
				try
				{
					if (callback != null)
					{
						// Pauses 50 ms per folder while a callback exists, so 200 folders add
						// about 10 seconds. On this path the calling thread is the UI thread.
						Thread.Sleep(50);
						if (_language == "de")
						{
							callback.SetText("Even geduld a.u.b. - Maak mappenboom [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
						}
						else if (_language == "es")
						{
							callback.SetText("Por favor espere - Crear árbol de carpetas [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
						}
						else if (_language == "fr")
						{
							callback.SetText("Veuillez patienter - Construire l'arborescence des dossiers [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
						}
						else if (_language == "it")
						{
							callback.SetText("Attendere - Crea albero delle cartelle [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
						}
						else if (_language == "ja")
						{
							callback.SetText("お待ちください - フォルダーツリーを作成します [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
						}
						else
						{
							callback.SetText("Please wait - Build Folder Tree [" + folder.FullPath.Replace(OSTFilePath, "") + "]");
						}
                        // Same 0-based stepping as above: the last folder reports Count minus one.
                        callback.StepTo(c);
						c++;
					}
				}
				catch
				{
				}
				try
				{
					// The branches below repeat the delegate's work: the same class filters and
					// the same key-based path walk.
					if (FolderCls == "All")
					{
						string parentkey = "";
						TreeNode nodeFinal = null;
						string pF = folder.FullPath;
						if (pF != null && !folder.folderInfo.ContainerClass.ToLower().Contains("contact") && !folder.folderInfo.ContainerClass.ToLower().Contains("appointment") && !folder.folderInfo.ContainerClass.ToLower().Contains("stickynote") && !folder.folderInfo.ContainerClass.ToLower().Contains("task") && !folder.folderInfo.ContainerClass.ToLower().Contains("journal"))
						{
							try
							{
								clsFolderList flR = folder;
								flR.FullPath = pF;
								pF = pF.Replace(OSTFilePath, "");
								string[] subpaths = pF.Split(sep);
								foreach (string pathFolder in subpaths)
								{
									try
									{
										if (pathFolder != "")
										{
											try
											{
												parentkey = parentkey + pathFolder + sep.ToString();
												int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
												// Looks up the accumulated key anywhere under this
												// file's root, so shared parent folders are created
												// only once.
												TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
												if (childNode.Length == 0)
												{
													if (nodeFinal == null)
													{
														// The first missing segment attaches to the file
														// root, and later ones attach under the last node
														// reached.
														nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
														if (flR.TreeNode.FullPath == nodeFinal.FullPath)
														{
															flR.TreeNode = nodeFinal;
														}
													}
													else
													{
														nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
														if (flR.TreeNode.FullPath == nodeFinal.FullPath)
														{
															flR.TreeNode = nodeFinal;
														}
													}
												}
												else
												{
													nodeFinal = childNode[0];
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
								// With several sources, FolderListMail gathers folders from all of
								// them in source order.
								FolderListMail.Add(flR);
							}
							catch
							{
							}
						}
					}
					else if (FolderCls == "contact")
					{
						string parentkey = "";
						TreeNode nodeFinal = null;
						string pF = folder.FullPath;
						if (pF != null)
						{
							try
							{
								if (folder.folderInfo.ContainerClass.ToLower().Contains("contact"))
								{
									try
									{
										clsFolderList flR = folder;
										flR.FullPath = pF;
										pF = pF.Replace(OSTFilePath, "");
										string[] subpaths = pF.Split(sep);
										foreach (string pathFolder in subpaths)
										{
											if (pathFolder != "")
											{
												try
												{
													parentkey = parentkey + pathFolder + sep.ToString();
													int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
													TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
													if (childNode.Length == 0)
													{
														if (nodeFinal == null)
														{
															nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
														else
														{
															nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
													}
													else
													{
														nodeFinal = childNode[0];
													}
												}
												catch
												{
												}
											}
										}
										// Only folders whose class contains contact reach this
										// list.
										FolderListContact.Add(flR);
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
					else if (FolderCls == "calendar")
					{
						string parentkey = "";
						TreeNode nodeFinal = null;
						string pF = folder.FullPath;
						if (pF != null)
						{
							try
							{
								if (folder.folderInfo.ContainerClass.ToLower().Contains("appointment"))
								{
									try
									{
										clsFolderList flR = folder;
										flR.FullPath = pF;
										pF = pF.Replace(OSTFilePath, "");
										string[] subpaths = pF.Split(sep);
										foreach (string pathFolder in subpaths)
										{
											if (pathFolder != "")
											{
												try
												{
													parentkey = parentkey + pathFolder + sep.ToString();
													int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
													TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
													if (childNode.Length == 0)
													{
														if (nodeFinal == null)
														{
															nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
														else
														{
															nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
													}
													else
													{
														nodeFinal = childNode[0];
													}
												}
												catch
												{
												}
											}
										}
										// Only folders whose class contains appointment reach this
										// list.
										FolderListCalendar.Add(flR);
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
					else if (FolderCls == "notes")
					{
						string parentkey = "";
						TreeNode nodeFinal = null;
						string pF = folder.FullPath;
						if (pF != null)
						{
							try
							{
								if (folder.folderInfo.ContainerClass.ToLower().Contains("stickynote"))
								{
									try
									{
										clsFolderList flR = folder;
										flR.FullPath = pF;
										pF = pF.Replace(OSTFilePath, "");
										string[] subpaths = pF.Split(sep);
										foreach (string pathFolder in subpaths)
										{
											try
											{
												if (pathFolder != "")
												{
													parentkey = parentkey + pathFolder + sep.ToString();
													int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
													TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
													if (childNode.Length == 0)
													{
														if (nodeFinal == null)
														{
															nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
														else
														{
															nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
													}
													else
													{
														nodeFinal = childNode[0];
													}
												}
											}
											catch
											{
											}
										}
										// Only folders whose class contains stickynote reach this
										// list.
										FolderListNotes.Add(flR);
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
					else if (FolderCls == "task")
					{
						string parentkey = "";
						TreeNode nodeFinal = null;
						string pF = folder.FullPath;
						if (pF != null)
						{
							try
							{
								if (folder.folderInfo.ContainerClass.ToLower().Contains("task"))
								{
									try
									{
										clsFolderList flR = folder;
										flR.FullPath = pF;
										pF = pF.Replace(OSTFilePath, "");
										string[] subpaths = pF.Split(sep);
										foreach (string pathFolder in subpaths)
										{
											if (pathFolder != "")
											{
												try
												{
													parentkey = parentkey + pathFolder + sep.ToString();
													int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
													TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
													if (childNode.Length == 0)
													{
														if (nodeFinal == null)
														{
															nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
														else
														{
															nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
													}
													else
													{
														nodeFinal = childNode[0];
													}
												}
												catch
												{
												}
											}
										}
										// Only folders whose class contains task reach this list.
										FolderListTask.Add(flR);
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
					else if (FolderCls == "journal")
					{
						string parentkey = "";
						TreeNode nodeFinal = null;
						string pF = folder.FullPath;
						if (pF != null)
						{
							try
							{
								if (folder.folderInfo.ContainerClass.ToLower().Contains("journal"))
								{
									try
									{
										clsFolderList flR = folder;
										flR.FullPath = pF;
										pF = pF.Replace(OSTFilePath, "");
										string[] subpaths = pF.Split(sep);
										foreach (string pathFolder in subpaths)
										{
											if (pathFolder != "")
											{
												try
												{
													parentkey = parentkey + pathFolder + sep.ToString();
													int imageIndex = GetImageIndex(pathFolder, folder.folderInfo.ContainerClass);
													TreeNode[] childNode = treeNode.Nodes.Find(parentkey, searchAllChildren: true);
													if (childNode.Length == 0)
													{
														if (nodeFinal == null)
														{
															nodeFinal = treeNode.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
														else
														{
															nodeFinal = nodeFinal.Nodes.Add(parentkey, pathFolder, imageIndex, imageIndex);
															if (flR.TreeNode.FullPath == nodeFinal.FullPath)
															{
																flR.TreeNode = nodeFinal;
															}
														}
													}
													else
													{
														nodeFinal = childNode[0];
													}
												}
												catch
												{
												}
											}
										}
										// Only folders whose class contains journal reach this
										// list.
										FolderListJournal.Add(flR);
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
				catch
				{
				}
			}
		}
		catch (Exception exp)
		{
			// Failures outside the per-folder catches are shown in a message box, and the tree
			// keeps whatever nodes were added before the failure.
			MessageBox.Show(exp.Message);
		}
	}
}
