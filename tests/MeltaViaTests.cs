/*
 * Drives the main form in xUnit tests, reaching its controls and private members by name. The
 * tests check the language texts, folder trees, message list, preview files, icon rules and
 * restart. Names flattens a tree and Rows flattens a list view into plain strings, so a whole tree
 * or table compares in one assert. Select activates the band that holds a tree, picks a node and
 * pumps messages so the form reacts before any assert. State that would outlive a test, namely the
 * language setting and an Idle handler, is put back in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Guifreaks.NavigationBar;
using Microsoft.Win32;
using Xunit;
using static Support;
using MainForm = meltaVia.meltaVia;

public class MeltaViaTests
{
    /// <summary>
    /// Depth-first, parent before children: a root holding Inbox(2), which holds Projects(1), gives
    /// "Inbox(2) Projects(1)".
    /// </summary>
    static string Names(TreeNode root) => string.Join(" ", root.Nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? " " + Names(n) : "")));

    /// <summary>
    /// Each row is its sub-item texts joined by "|", first column included, for example "0|date|Ann
    /// Lee&lt;...&gt;|Quarterly report|IPM.Note|True".
    /// </summary>
    static string[] Rows(ListView list) => list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();

    static void Select(MainForm form, string tree, string folder)
    {
        TreeView view = Field<TreeView>(form, tree);
        // The tree's parent is cast to NaviBand, so each tree has to sit directly inside its band
        // or the cast throws.
        Field<NaviBar>(form, "naviBar1").ActiveBand = (NaviBand)view.Parent;
        view.SelectedNode = Find(view.Nodes, folder);
        // Pumps pending window messages so work queued by the selection is done before the caller
        // asserts.
        Application.DoEvents();
    }

    [Fact]
    public void WindowOpensInTheConfiguredLanguageWithItsSevenBands()
    {
        using (MainForm form = Open())
        {
            // Starts from the "en" setting that the finally block below restores, so the first
            // window shows English menu, toolbar, band and column texts.
            Assert.Equal("File", Field<ToolStripMenuItem>(form, "MainMenuFile").Text.Trim());
            Assert.Equal("Add File", Field<ToolStripButton>(form, "toolStripOpen").Text.Trim());
            NaviBar bar = Field<NaviBar>(form, "naviBar1");
            Assert.Equal(new[] { "Folders", "Mails", "Contact", "Calendar", "Task", "Notes", "Journal" }, bar.Bands.Select(b => b.Text));
            Assert.Same(Field<NaviBand>(form, "naviBandFolder"), bar.ActiveBand);
            Assert.Equal(new[] { "No", "Date", "From", "Subject", "Type", "Attachment" }, Field<FastObjectListView>(form, "fastObjectListView1").Columns.Cast<ColumnHeader>().Select(c => c.Text));
        }
        // UpdateConfig writes the exe's config file, and a form opened afterwards reads the new
        // value, so the second window shows French texts.
        new meltaVia.ChangeLanguage().UpdateConfig("language", "fr");
        try
        {
            using (MainForm form = Open())
            {
                Assert.Equal("Ajouter le fichier", Field<ToolStripButton>(form, "toolStripOpen").Text.Trim());
                Assert.Equal("Dossiers", Field<NaviBar>(form, "naviBar1").Bands[0].Text);
            }
        }
        finally
        {
            // Put back in finally so that a failed assert leaves no French setting behind for
            // later tests.
            new meltaVia.ChangeLanguage().UpdateConfig("language", "en");
        }
    }

    [Fact]
    public void AddFileFillsTheFolderTreeAndEachCategoryTree()
    {
        // Folders without messages show no count. Old has no class and stays under Archive in the
        // mail tree, while People (IPF.Contact) goes only to the contact tree.
        string noMessages = Outline("<folder name='Archive' class='IPF.Note'><folder name='Old'/></folder><folder name='People' class='IPF.Contact'/>");
        using (MainForm form = Open(SamplePst))
        {
            // SamplePst is already open, so opening it again adds no second node and it stays
            // first, ahead of the newly added outline.
            Call(form, "OpenSourceFiles", new object[] { new[] { noMessages, SamplePst } });
            TreeView folders = Field<TreeView>(form, "treeView1");
            Assert.Equal(new[] { SamplePst, noMessages }, folders.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal("Inbox(2) Projects(1) Sent Items(1) Deleted Items Contacts(1) Calendar(1) Tasks(1) Notes(1) Journal(1)", Names(folders.Nodes[0]));
            Assert.Equal("Archive Old People", Names(folders.Nodes[1]));
            TreeView mails = Field<TreeView>(form, "treeViewMails");
            // Each category tree gets one root per file, holding only the folders of its kind; the
            // contact, calendar, task, notes and journal folders are left out of the mail tree.
            Assert.Equal(2, mails.Nodes.Count);
            Assert.Equal("Inbox(2) Projects(1) Sent Items(1) Deleted Items", Names(mails.Nodes[0]));
            Assert.Equal("Archive Old", Names(mails.Nodes[1]));
            Assert.Equal("Contacts(1)", Names(Field<TreeView>(form, "treeViewContact").Nodes[0]));
            Assert.Equal("People", Names(Field<TreeView>(form, "treeViewContact").Nodes[1]));
            Assert.Equal("Calendar(1)", Names(Field<TreeView>(form, "treeViewCalendar").Nodes[0]));
            Assert.Equal("Tasks(1)", Names(Field<TreeView>(form, "treeViewTask").Nodes[0]));
            Assert.Equal("Notes(1)", Names(Field<TreeView>(form, "treeViewNotes").Nodes[0]));
            Assert.Equal("Journal(1)", Names(Field<TreeView>(form, "treeViewJournal").Nodes[0]));
        }
        string corrupt = Path.GetTempFileName();
        File.WriteAllText(corrupt, "not a mailbox");
        // Text that is not XML leads to exactly one reported message carrying the XML parser's
        // "root level" error, not to an unhandled exception.
        Assert.Contains("root level", Assert.Single(Messages(() => Open(corrupt).Dispose())));
    }

    [Fact]
    public void CancelInTheProgressWindowStopsTheScan()
    {
        // 400 folders give the scan many steps, so a cancel at the first idle moment stops it
        // partway, with at most 100 folder nodes built.
        string many = Outline(string.Concat(Enumerable.Range(0, 400).Select(i => "<folder name='F" + i + "'/>")));
        EventHandler cancel = delegate
        {
            // Calls the Cancel handler of every open progress window directly, as a click would,
            // at each idle moment of the message loop.
            foreach (Form window in Application.OpenForms.OfType<meltaVia.ProgressWindow>().ToList())
                Call(window, "buttonCancel_Click", window, EventArgs.Empty);
        };
        Application.Idle += cancel;
        try
        {
            using (MainForm form = Open(many))
            {
                Assert.InRange(Field<TreeView>(form, "treeView1").Nodes[0].Nodes.Count, 0, 100);
            }
        }
        finally
        {
            // Removed in finally because Application.Idle is static and would go on cancelling
            // progress windows in later tests.
            Application.Idle -= cancel;
        }
    }

    [Fact]
    public void SelectingAFolderInAnyTreeListsItsMessages()
    {
        using (MainForm form = Open(SamplePst))
        {
            ListView list = Field<FastObjectListView>(form, "fastObjectListView1");
            // Rows are numbered from 0 in folder order, and the date uses DateTime.ToString in the
            // current culture. The last column is True only for the message that has an
            // attachment.
            Select(form, "treeView1", "Inbox(2)");
            Assert.Equal(new[]
            {
                "0|" + new DateTime(2024, 3, 1, 9, 30, 0) + "|Ann Lee<ann.lee@example.com>|Quarterly report|IPM.Note|True",
                "1|" + new DateTime(2024, 3, 2, 12, 15, 0) + "|Dan Brown<dan.brown@example.com>|Team lunch|IPM.Note|False"
            }, Rows(list));
            Select(form, "treeViewContact", "Contacts(1)");
            // A contact row has an empty From column and shows the contact's name as its subject.
            Assert.Equal(new[] { "0|" + new DateTime(2024, 1, 10) + "||Ann Lee|IPM.Contact|False" }, Rows(list));
            Select(form, "treeView1", "Deleted Items");
            Assert.Empty(list.Items);
            // With EDBTempPath under a temp file instead of a folder, writing the preview fails.
            // The failure must come out as one message, and the form must end up enabled with its
            // progress bar hidden.
            typeof(MainForm).GetField("EDBTempPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, Path.GetTempFileName() + "/preview/");
            Assert.Single(Messages(() => Select(form, "treeView1", "Inbox(2)")));
            Assert.True(Field<NaviBar>(form, "naviBar1").Enabled && Field<TreeView>(form, "treeView1").Enabled);
            Assert.False(Field<ProgressBar>(form, "progressBar1").Visible);
        }
    }

    [Fact]
    public void SelectingAMessagePreviewsItsFieldsAttachmentsAndBody()
    {
        // A random name, so that the check below for nothing written next to the preview folder
        // can't be fooled by a leftover file.
        string outside = Guid.NewGuid().ToString("N") + ".txt";
        string rtf = Outline(@"<folder name='Inbox' class='IPF.Note'><message subject='Rich' from='Ann' fromAddress='ann@example.com' date='2024-05-01T08:00:00'>
            <to name='Bob' address='bob@example.com'/><to address='eve@example.com'/><cc name='Carol'/><attachment name='../" + outside + @"'>QUJD</attachment>
            <body>{\rtf1\ansi{\fonttbl\f0 Arial;}\f0 Hello\par World}</body></message></folder>");
        // The second file has one Inbox message with an RTF body, a To entry without a name, a Cc
        // with only a name, and an attachment whose name climbs one folder up.
        using (MainForm form = Open(SamplePst, rtf))
        {
            ListView list = Field<FastObjectListView>(form, "fastObjectListView1");
            string preview = Field<string>(form, "EDBTempPath");
            Select(form, "treeView1", "Inbox(2)");
            list.Items[0].Selected = true;
            Application.DoEvents();
            Assert.Equal("Ann Lee<ann.lee@example.com>", Field<TextBox>(form, "textBoxszFrom").Text);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0).ToString(), Field<TextBox>(form, "textBoxszDate").Text);
            Assert.Equal("Bob Stone [bob.stone@example.com]", Field<TextBox>(form, "textBoxszTo").Text);
            Assert.Equal("Carol White [carol.white@example.com]", Field<TextBox>(form, "textBoxszCc").Text);
            Assert.Equal("Quarterly report", Field<TextBox>(form, "textBoxszSubject").Text);
            ListViewItem attachment = Field<ListView>(form, "listView1").Items.Cast<ListViewItem>().Single();
            Assert.Equal("report.txt", attachment.Text);
            // The attachment list uses the form's small image list, and the item's icon index must
            // lie inside that list.
            Assert.Same(Field<ImageList>(form, "_smallImageList"), attachment.ListView.SmallImageList);
            Assert.InRange(attachment.ImageIndex, 0, attachment.ListView.SmallImageList.Images.Count - 1);
            // Selecting a message writes each attachment under its own name, and the body as
            // body.txt or body.html, into EDBTempPath.
            Assert.Equal("Quarterly report: all good.", File.ReadAllText(preview + "report.txt"));
            Assert.Equal("Hello Bob, the quarterly report is attached.", File.ReadAllText(preview + "body.txt"));

            list.Items[1].Selected = true;
            Application.DoEvents();
            // A message without attachments empties the list instead of keeping the previous
            // message's entries.
            Assert.Empty(Field<ListView>(form, "listView1").Items);
            Assert.Contains("<b>Friday</b>", File.ReadAllText(preview + "body.html"));

            // "Inbox(1)" is the second file's Inbox; Find goes by node text, so the two Inboxes
            // are told apart only by their counts.
            Select(form, "treeView1", "Inbox(1)");
            list.Items[0].Selected = true;
            Application.DoEvents();
            // Recipients show as "Name [address]" joined by commas, with just the name or just the
            // address when only one is given.
            Assert.Equal("Bob [bob@example.com],eve@example.com", Field<TextBox>(form, "textBoxszTo").Text);
            Assert.Equal("Carol", Field<TextBox>(form, "textBoxszCc").Text);
            // The RTF body is turned into plain text before it is saved: the font table is dropped
            // and \par becomes a line break.
            Assert.Equal("Hello" + Environment.NewLine + "World", File.ReadAllText(preview + "body.txt"));
            // The attachment named "../" plus a file name is saved inside the preview folder under
            // its last part, and nothing is written one level up.
            Assert.Equal("ABC", File.ReadAllText(preview + outside));
            Assert.False(File.Exists(Path.Combine(preview, "..", outside)));
        }
    }

    [Fact]
    public void CheckingAFolderDoesTheSameToTheFoldersUnderItInEveryTree()
    {
        using (MainForm form = Open(SamplePst))
        {
            TreeView folders = Field<TreeView>(form, "treeView1");
            TreeView mails = Field<TreeView>(form, "treeViewMails");
            // Unchecking a folder in the folder tree unchecks its subfolders and the same folders
            // in the mail tree, while siblings such as Sent Items stay checked.
            Find(folders.Nodes, "Inbox(2)").Checked = false;
            Assert.False(Find(folders.Nodes, "Projects(1)").Checked);
            Assert.False(Find(mails.Nodes, "Inbox(2)").Checked);
            Assert.False(Find(mails.Nodes, "Projects(1)").Checked);
            Assert.True(Find(mails.Nodes, "Sent Items(1)").Checked);
            Find(folders.Nodes, "Inbox(2)").Checked = true;
            Assert.True(Find(mails.Nodes, "Projects(1)").Checked);
            TreeView contacts = Field<TreeView>(form, "treeViewContact");
            // Unchecking a file's root node in a category tree spreads down to its folders there.
            contacts.Nodes[0].Checked = false;
            Assert.False(Find(contacts.Nodes, "Contacts(1)").Checked);
        }
    }

    [Fact]
    public void ChoosingALanguageSavesItAndRestartsTheProgramInIt()
    {
        string built = Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath);
        string program = Path.Combine(Path.GetTempPath(), "meltaVia-restart-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(program);
        // Copies the meltaVia net48 build of the same configuration as the test build, found by
        // the folder name above the test output, into a fresh temp folder, so the saved config
        // never touches the build itself.
        foreach (string file in Directory.GetFiles(Path.GetFullPath(Path.Combine(built, "..", "..", "..", "..", "meltaVia", "bin", new DirectoryInfo(built).Parent.Name, "net48"))))
            File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
        string exe = Path.Combine(program, "meltaVia.exe");
        // Started under mono with shell execute off, so the process id can be matched against the
        // window and against the restarted process.
        Process first = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false });
        try
        {
            // xdotool waits up to 60 s for a visible window titled exactly meltaVia that belongs
            // to this process, and prints its window id.
            string window = Run("timeout", "60 xdotool search --sync --onlyvisible --pid " + first.Id + " --name ^meltaVia$");
            // Two clicks at fixed points of the window open a menu and pick an item in it; the
            // config check below shows that the item chosen is German.
            Run("xdotool", "sleep 1 mousemove --window " + window + " 1090 12 click 1 sleep 1 mousemove --window " + window + " 1108 64 click 1");
            Assert.True(first.WaitForExit(30000));
            Assert.Contains("<add key=\"language\" value=\"de\" />", File.ReadAllText(exe + ".config"));
            string restarted = "";
            // Polls pgrep every 500 ms, for up to 120 tries (60 s), until a process started from
            // the copied exe shows up.
            for (int wait = 0; wait < 120 && restarted == ""; wait++, System.Threading.Thread.Sleep(500))
                restarted = Run("pgrep", "-f " + exe);
            // The restart must be a new process with a window of its own.
            Assert.NotEqual(first.Id.ToString(), restarted);
            Assert.NotEqual("", Run("timeout", "60 xdotool search --sync --onlyvisible --pid " + restarted + " --name ^meltaVia$"));
        }
        finally
        {
            // Runs even after a failed assert, so no copy keeps running and the temp folder is
            // removed.
            Run("pkill", "-f " + exe);
            Directory.Delete(program, true);
        }
    }

    [Fact]
    public void TheProgramStaysATrial()
    {
        using (MainForm form = Open())
        {
            // After LoadLInformation runs, the buy and activate buttons must still be visible, and
            // no Software\meltaVia key may exist under the current user.
            Call(form, "LoadLInformation");
            Assert.True(Field<ToolStripButton>(form, "toolStripButtonBuyNow").Visible);
            Assert.True(Field<ToolStripButton>(form, "toolStripButtonActivateNow").Visible);
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\meltaVia"));
        }
    }

    [Fact]
    public void RulesOfTheFolderIcons()
    {
        // Each case gives a name, a folder class and the expected image index. Inbox, Sent Items,
        // Deleted Items and Drafts get their own index whatever their class, while any other name
        // falls back to its class, with IPF.Note giving 0.
        var cases = new[] { ("Inbox", "IPF.Note", 2), ("Sent Items", "", 12), ("Deleted Items", "", 5), ("Drafts", "", 6), ("Mine", "IPF.Contact", 4), ("Mine", "IPF.Appointment", 3), ("Mine", "IPF.StickyNote", 9), ("Mine", "IPF.Journal", 7), ("Mine", "IPF.Task", 13), ("Mine", "IPF.Note", 0) };
        using (MainForm form = new MainForm())
        {
            foreach (var (name, folderClass, index) in cases)
                Assert.Equal(index, Call(form, "GetImageIndex", name, folderClass));
        }
    }

    [Fact]
    public void RichTextIsTurnedIntoPlainText()
    {
        Assert.Equal("Caf\u00e9 {1}\tend" + Environment.NewLine + "\u20ac", Call(typeof(MainForm), "ConvertRTF2TEXT", @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\*\generator Word;}{\colortbl;\red0\green0\blue0;}\f0 Caf\'e9 \{1\}\tab end\par \u8364?}"));
        // Text that is not RTF comes back unchanged, braces included.
        Assert.Equal("plain {text}", Call(typeof(MainForm), "ConvertRTF2TEXT", "plain {text}"));
    }
}
