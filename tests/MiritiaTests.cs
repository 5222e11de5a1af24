/*
 * Tests the mail-import library and the PDF writer against outlined mailboxes. A shared outline of
 * seven items of different classes is written to a temp file once, and Message reopens that file
 * to extract one item by position. Each test builds an O365_Lib over a fresh ExchangeService, so
 * folders made in one test don't show in another. Most tests first pick or create a target folder
 * with InitFolderPathID, then import, then read items back with getItemsList to check fields,
 * order and paging. The last tests run the Example program as a separate process, read its PDFs
 * through pdftotext, and check the date and recipient formatting helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using access_o365;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Microsoft.Exchange.WebServices.Data;
using miritia;
using Xunit;
using static Support;

public class MiritiaTests
{
    /// <summary>
    /// Order matters, because Message(index) picks by position: 0 is the mail, 1 the contact, 2 the
    /// appointment, 3 the task, 4 the sticky note, 5 the activity and 6 the recipients mail. Adding
    /// or reordering items shifts every index used below.
    /// </summary>
    static readonly string Items = Outline(@"<folder name='All'>
        <message class='IPM.Note' subject='Mail' from='Ann Lee' fromAddress='ann@example.com' date='2024-03-01T09:30:00'>
            <to name='Bob' address='bob@example.com'/><body>Hello Bob</body></message>
        <message class='IPM.Contact' subject='Ann'><body>Met at the fair</body>
            <prop name='NameInfo.DisplayName'>Ann Lee</prop><prop name='NameInfo.GivenName'>Ann</prop><prop name='NameInfo.Surname'>Lee</prop>
            <prop name='ProfessionalInfo.CompanyName'>Example Ltd</prop><prop name='ProfessionalInfo.Title'>Accountant</prop>
            <prop name='PhysicalAddresses.HomeAddress.Street'>2 Elm Road</prop><prop name='PhysicalAddresses.HomeAddress.City'>Springfield</prop>
            <prop name='PhysicalAddresses.HomeAddress.Country'>United States</prop><prop name='PhysicalAddresses.HomeAddress.CountryCode'>US</prop>
            <prop name='ElectronicAddresses.Email1.DisplayName'>Ann</prop><prop name='ElectronicAddresses.Email1.EmailAddress'>ann@example.com</prop>
            <prop name='ElectronicAddresses.Email2.DisplayName'>No address</prop>
            <prop name='Telephones.MobileTelephoneNumber'>555 0100</prop><prop name='ElectronicAddresses.BusinessFax.FaxNumber'>555 0199</prop></message>
        <message class='IPM.Appointment' subject='Meeting'><html>&lt;p&gt;Agenda&lt;/p&gt;</html><prop name='Location'>Room 4</prop>
            <prop name='StartDate'>2024-03-06T14:00:00</prop><prop name='EndDate'>2024-03-06T15:00:00</prop></message>
        <message class='IPM.Task' subject='Report'><body>Write it</body><attachment name='t.txt'>QUJD</attachment>
            <prop name='StartDate'>2024-03-01T09:00:00</prop><prop name='DueDate'>2024-03-29T17:00:00</prop></message>
        <message class='IPM.StickyNote' subject='Call'><body>Call the bank</body></message>
        <message class='IPM.Activity' subject='Phone call'><body>Talked</body>
            <prop name='StartDate'>2024-03-02T16:00:00</prop><prop name='DueDate'>2024-03-02T16:20:00</prop></message>
        <message class='IPM.Note' subject='Recipients'><to name='Bob' address='bob@example.com'/><to name='Carol'/><to address='dan@example.com'/>
            <cc name='Eve' address='eve@example.com'/></message>
        </folder>");

    /// <summary>
    /// Reopens the outline file on each call and extracts the item at index from the first
    /// subfolder of the root, so a test can ask for the same index several times, as the
    /// import-by-type test does.
    /// </summary>
    static MapiMessage Message(int index)
    {
        using (PersonalStorage pst = PersonalStorage.FromFile(Items))
        {
            return pst.ExtractMessage(pst.RootFolder.GetSubFolders()[0].GetContents(false)[index]);
        }
    }

    /// <summary>
    /// Builds the library with default AccessParameters. A null service gets a new ExchangeService,
    /// and the mailbox is passed through as is, with null standing for the service's own mailbox in
    /// the folder test below.
    /// </summary>
    static O365_Lib Lib(ExchangeService service = null, string mailbox = null) => new O365_Lib(service ?? new ExchangeService(), new AccessParameters(), mailbox);

    [Fact]
    public void InitFolderPathIdFindsOrCreatesTheFolderPath()
    {
        // Runs the same checks for the default mailbox (null) and for a named one, so well-known
        // folders must resolve in whichever mailbox the library was built for.
        foreach (string mailbox in new[] { null, "other@example.com" })
        {
            var service = new ExchangeService();
            O365_Lib lib = Lib(service, mailbox);
            Folder inbox = Folder.Bind(service, new FolderId(WellKnownFolderName.Inbox, mailbox));
            // A top-level name that matches a well-known folder returns that folder itself rather
            // than a new one.
            Assert.Same(inbox, lib.InitFolderPathID("Inbox", "IPF.Note"));
            // Both backslash and forward slash split the path. The last segment, "2024", is
            // returned, created under Inbox below an intermediate Projects folder.
            Folder nested = lib.InitFolderPathID("Inbox\\Projects/2024", "IPF.Note");
            Assert.Equal("2024", nested.DisplayName);
            // Asking again with only backslashes returns the same folder object, so existing
            // segments are found and not duplicated. The next assertion confirms that Inbox holds
            // a single Projects child.
            Assert.Same(nested, lib.InitFolderPathID("Inbox\\Projects\\2024", "IPF.Note"));
            Assert.Equal(new[] { "Projects" }, service.FindFolders(inbox.Id, new FolderView(10)).Select(f => f.DisplayName));
            Folder contacts = Folder.Bind(service, new FolderId(WellKnownFolderName.Contacts, mailbox));
            // For the contact class the path is ignored: the mailbox's Contacts folder is returned
            // and also kept as EWS_ContactCurrentFolder.
            Assert.Same(contacts, lib.InitFolderPathID("Old\\My Contacts", "IPF.Contact"));
            Assert.Same(contacts, lib.EWS_ContactCurrentFolder);
            // The Calendar and Tasks names map to their well-known folders for their classes.
            Assert.Same(Folder.Bind(service, new FolderId(WellKnownFolderName.Calendar, mailbox)), lib.InitFolderPathID("Calendar", "IPF.Appointment"));
            Assert.Same(Folder.Bind(service, new FolderId(WellKnownFolderName.Tasks, mailbox)), lib.InitFolderPathID("Tasks", "IPF.Task"));
        }
    }

    [Fact]
    public void CreatedFoldersTakeTheClassOfTheirType()
    {
        // The class passed in picks the new folder's FolderClass: a meeting request gives
        // IPF.Appointment and IPF.Journal gives IPF.Activity. With an empty class the name
        // decides, so "Journal" gets IPF.Activity and "Archive" falls back to IPF.Note.
        Assert.Equal("IPF.Appointment", Lib().InitFolderPathID("Events", "IPM.Schedule.Meeting.Request").FolderClass);
        Assert.Equal("IPF.Activity", Lib().InitFolderPathID("Diary", "IPF.Journal").FolderClass);
        Assert.Equal("IPF.StickyNote", Lib().InitFolderPathID("Notes", "IPF.StickyNote").FolderClass);
        Assert.Equal("IPF.Contact", Lib().InitFolderPathID("People", "IPF.Contact").FolderClass);
        Assert.Equal("IPF.Task", Lib().InitFolderPathID("Todo", "IPF.Task").FolderClass);
        Assert.Equal("IPF.Activity", Lib().InitFolderPathID("Journal", "").FolderClass);
        Assert.Equal("IPF.Note", Lib().InitFolderPathID("Archive", "").FolderClass);
    }

    [Fact]
    public void ImportOffice365ServerImportsEachItemByItsType()
    {
        O365_Lib lib = Lib();
        // Before any folder has been chosen with InitFolderPathID, the import returns an empty
        // string rather than "success" or "fail".
        Assert.Equal("", lib.ImportOffice365Server("IPM.Note", Message(0)));
        // The folder chosen here becomes the target of the later ImportOffice365Server calls,
        // which take no folder id.
        Folder folder = lib.InitFolderPathID("Imported", "IPF.Note");
        foreach (int index in new[] { 0, 1, 2, 3 })
            Assert.Equal("success", lib.ImportOffice365Server(Message(index).MessageClass, Message(index)));
        // Items come back in import order, each with the class of its source message.
        Assert.Equal(new[] { "IPM.Note", "IPM.Contact", "IPM.Appointment", "IPM.Task" }, lib.getItemsList(folder.Id).Select(item => item.ItemClass));
    }

    [Fact]
    public void ImportMailItemsTakesTheMessageOrItsMimeFile()
    {
        O365_Lib lib = Lib();
        // A fresh directory gives the file check below an empty starting point.
        lib.tempPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        Folder folder = lib.InitFolderPathID("Mails", "IPF.Note");
        // Importing straight from a MapiMessage leaves no file behind in tempPath.
        Assert.Equal("success", lib.ImportMailItems(folder.Id, Message(0)));
        Assert.Empty(Directory.GetFiles(lib.tempPath));
        string eml = Path.GetTempFileName();
        Message(0).Save(eml, SaveOptions.DefaultEml);
        // This overload takes the path of an EML file and a received date, and the date given
        // replaces the message's own.
        Assert.Equal("success", lib.ImportMailItems(folder.Id, eml, new DateTime(2020, 1, 2, 3, 4, 5)));
        var mails = lib.getItemsList(folder.Id).Cast<EmailMessage>().ToList();
        Assert.All(mails, mail => Assert.Equal(("Mail", "Hello Bob", "ann@example.com"), (mail.Subject, mail.Body.Text.Trim(), mail.From.Address)));
        // The first mail keeps its outline date, 09:30 on 1 March 2024; the second gets the date
        // passed in.
        Assert.Equal(new[] { new DateTime(2024, 3, 1, 9, 30, 0), new DateTime(2020, 1, 2, 3, 4, 5) }, mails.Select(mail => mail.DateTimeReceived));
    }

    [Fact]
    public void ImportContactItemsKeepsTheContactsFields()
    {
        O365_Lib lib = Lib();
        Folder folder = lib.InitFolderPathID("Contacts", "IPF.Contact");
        // ToMapiMessageItem turns the contact message into a MapiContact, which the cast requires.
        Assert.Equal("success", lib.ImportContactItems(folder.Id, (MapiContact)Message(1).ToMapiMessageItem()));
        var contact = (Contact)lib.getItemsList(folder.Id).Single();
        Assert.Equal(("Ann Lee", "Ann", "Lee", "Example Ltd", "Accountant"), (contact.DisplayName, contact.GivenName, contact.Surname, contact.CompanyName, contact.JobTitle));
        PhysicalAddressEntry home = contact.PhysicalAddresses[PhysicalAddressKey.Home];
        Assert.Equal(("2 Elm Road", "Springfield", "United States"), (home.Street, home.City, home.CountryOrRegion));
        Assert.Equal("ann@example.com", contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address);
        // The second e-mail entry has a display name but no address, and the import leaves that
        // slot out entirely.
        Assert.False(contact.EmailAddresses.ContainsKey(EmailAddressKey.EmailAddress2));
        Assert.Equal(("555 0100", "555 0199"), (contact.PhoneNumbers[PhoneNumberKey.MobilePhone], contact.PhoneNumbers[PhoneNumberKey.BusinessFax]));
        Assert.Equal("Met at the fair", contact.Body.Text);
    }

    [Fact]
    public void ImportAppointmentItemsTakesTheItemOrItsMimeText()
    {
        O365_Lib lib = Lib();
        Folder folder = lib.InitFolderPathID("Calendar", "IPF.Appointment");
        Assert.Equal("success", lib.ImportAppointmentItems(folder.Id, (MapiCalendar)Message(2).ToMapiMessageItem()));
        // The string overload takes MIME text. An empty string returns "fail" and adds no item,
        // which is why the count below is 2.
        Assert.Equal("success", lib.ImportAppointmentItems(folder.Id, "Subject: Planning\r\nContent-Type: text/plain\r\n\r\nPlan the year\r\n"));
        Assert.Equal("fail", lib.ImportAppointmentItems(folder.Id, ""));
        var appointments = lib.getItemsList(folder.Id).Cast<Appointment>().ToList();
        Assert.Equal(2, appointments.Count);
        Appointment meeting = appointments[0];
        Assert.Equal(("Meeting", "Room 4", new DateTime(2024, 3, 6, 14, 0, 0), new DateTime(2024, 3, 6, 15, 0, 0)), (meeting.Subject, meeting.Location, meeting.Start, meeting.End));
        // The appointment's HTML body is kept as HTML, with its markup decoded from the outline.
        Assert.Equal((BodyType.HTML, "<p>Agenda</p>"), (meeting.Body.BodyType, meeting.Body.Text));
        Assert.Equal(("Planning", "Plan the year"), (appointments[1].Subject, appointments[1].Body.Text.Trim()));
    }

    [Fact]
    public void ImportTaskNoteAndActivityItems()
    {
        var service = new ExchangeService();
        O365_Lib lib = Lib(service);
        // A Note-class folder receives all three kinds here.
        Folder folder = lib.InitFolderPathID("Work", "IPF.Note");
        Assert.Equal("success", lib.ImportTaskItems(folder.Id, (MapiTask)Message(3).ToMapiMessageItem()));
        Assert.Equal("success", lib.ImportStickyNoteItems(folder.Id, (MapiNote)Message(4).ToMapiMessageItem()));
        // Unlike the other import methods, ImportActivityItems takes the service explicitly and
        // the raw MapiMessage.
        Assert.Equal("success", lib.ImportActivityItems(service, folder.Id, Message(5)));
        var items = lib.getItemsList(folder.Id);
        var task = (Microsoft.Exchange.WebServices.Data.Task)items[0];
        Assert.Equal(("Report", "Write it", new DateTime(2024, 3, 1, 9, 0, 0), new DateTime(2024, 3, 29, 17, 0, 0), "t.txt"), (task.Subject, task.Body.Text, task.StartDate, task.DueDate, task.Attachments.Single().Name));
        Assert.Equal(("IPM.StickyNote", "Call", "Call the bank"), (items[1].ItemClass, items[1].Subject, items[1].Body.Text));
        // The activity comes back as an EWS Task, with StartDate and DueDate carrying the call's
        // start and end, 16:00 to 16:20.
        var activity = (Microsoft.Exchange.WebServices.Data.Task)items[2];
        Assert.Equal(("Phone call", "Talked", new DateTime(2024, 3, 2, 16, 0, 0), new DateTime(2024, 3, 2, 16, 20, 0)), (activity.Subject, activity.Body.Text, activity.StartDate, activity.DueDate));
    }

    [Fact]
    public void GetItemsListReadsEveryPage()
    {
        O365_Lib lib = Lib();
        Folder folder = lib.InitFolderPathID("Many", "IPF.Note");
        foreach (int index in Enumerable.Range(0, 5))
            lib.ImportStickyNoteItems(folder.Id, new MapiNote { Subject = "note " + index });
        // With a page size of 2, five notes take three pages (2, 2, 1), and all five come back in
        // import order.
        Assert.Equal(Enumerable.Range(0, 5).Select(index => "note " + index), lib.getItemsList(folder.Id, 2).Select(item => item.Subject));
        var label = new Label();
        // The Label overload reports progress, and after five items its text ends with the count
        // 5.
        Assert.Equal(5, lib.getItemsList(folder.Id, label, 2).Count);
        Assert.Equal("Please wait loading items index - 5", label.Text);
        // This library's service does not find a folder from another ExchangeService, so both
        // overloads throw InvalidOperationException.
        FolderId elsewhere = Folder.Bind(new ExchangeService(), WellKnownFolderName.Inbox).Id;
        Assert.Throws<InvalidOperationException>(() => lib.getItemsList(elsewhere));
        Assert.Throws<InvalidOperationException>(() => lib.getItemsList(elsewhere, label));
    }

    [Fact]
    public void TheExampleWritesTheFirstMailAsPdf()
    {
        // A one-mail mailbox with To, Cc, Bcc and an attachment, for the Example program.
        string mailbox = Outline(@"<folder name='Inbox' class='IPF.Note'><message subject='Quarterly report' from='Ann Lee' fromAddress='ann@example.com' date='2024-03-01T09:30:00'>
            <to name='Bob' address='bob@example.com'/><cc address='carol@example.com'/><bcc name='Dan' address='dan@example.com'/>
            <body>The report is attached.</body><attachment name='report.txt'>QUJD</attachment></message></folder>");
        string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
        // Runs Example.exe under mono with the PDF path and the mailbox path, and captures its
        // standard output.
        string output = Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Example.exe") + " " + pdf + " " + mailbox);
        Assert.Contains("import IPM.Note \"Quarterly report\": success", output);
        Assert.Contains("item IPM.Note \"Quarterly report\"", output);
        // Checks two PDFs: the one at the given path, and one named after the .eml path with .pdf
        // appended. Both must hold the same header lines.
        foreach (string file in new[] { pdf, Path.ChangeExtension(pdf, ".eml") + ".pdf" })
        {
            string text = Run("pdftotext", file + " -");
            // Expected format: "Name [address]" for a named recipient, the bare address when there
            // is no name, and each attachment name followed by a semicolon.
            foreach (string line in new[] { "From: Ann Lee [ann@example.com]", "Date: " + new DateTime(2024, 3, 1, 9, 30, 0), "To: Bob [bob@example.com]", "Cc: carol@example.com", "Bcc: Dan [dan@example.com]", "Subject: Quarterly report", "Att: report.txt;", "The report is attached." })
                Assert.Contains(line, text);
        }
        // tempPath is a "pdf" folder inside a new directory, so its parent is a folder only this
        // test writes to.
        var creator = new PDFCreator { tempPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "pdf")).FullName };
        var mapi = new MapiMessage { Subject = "Escape" };
        // The attachment name starts with "../". Writing the PDF must not create outside.txt in
        // the parent of tempPath, as the final assertion checks.
        mapi.Attachments.Add(new MapiAttachment { FileName = "../outside.txt", BinaryData = new byte[] { 65 } });
        creator.CreatePDFFromHTMLFile(mapi, pdf);
        string eml = Path.Combine(creator.tempPath, "..", "mail.eml");
        // The same attachment name inside a MIME part of an EML file, checked through the
        // MailMessage overload.
        File.WriteAllText(eml, "Subject: Escape\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\nHi\r\n--b\r\nContent-Disposition: attachment; filename=\"../outside.txt\"\r\n\r\nA\r\n--b--\r\n");
        creator.CreatePDFFromHTMLFile(MailMessage.Load(eml), pdf);
        Assert.False(File.Exists(Path.Combine(creator.tempPath, "..", "outside.txt")));
    }

    [Fact]
    public void RulesOfDatesAndRecipients()
    {
        O365_Lib lib = Lib();
        // validateTime accepts a formatted real date but rejects DateTime's default value and text
        // that isn't a date.
        Assert.True(lib.validateTime(new DateTime(2024, 3, 6, 14, 0, 0).ToString()));
        Assert.False(lib.validateTime(default(DateTime).ToString()));
        Assert.False(lib.validateTime("not a date"));
        var pdf = new PDFCreator();
        MapiMessage message = Message(6);
        // Recipients are joined with commas and no spaces. A name with an address gives "Name
        // [address]", and a lone name or lone address gives just that.
        Assert.Equal("Bob [bob@example.com],Carol,dan@example.com", pdf.GetReciepent(message, MapiRecipientType.MAPI_TO));
        Assert.Equal("Eve [eve@example.com]", pdf.GetReciepent(message, MapiRecipientType.MAPI_CC));
        // A recipient type with no entries gives an empty string.
        Assert.Equal("", pdf.GetReciepent(message, MapiRecipientType.MAPI_BCC));
        // The MailAddressCollection overload follows the same format.
        var addresses = new MailAddressCollection { new MailAddress("bob@example.com", "Bob"), new MailAddress(null, "Carol"), new MailAddress("dan@example.com", null) };
        Assert.Equal("Bob [bob@example.com],Carol,dan@example.com", pdf.GetReciepent(addresses));
    }
}
