// The example of the library part (miritia): opens a mailbox file, creates its folders in an Office 365
// mailbox (here the in-memory stand-in of stubs/Microsoft.Exchange.WebServices), imports every message,
// lists each folder's items, and writes the first mail as a PDF, from the message and from its EML file.
// Usage: Example.exe [pdf-path] [mailbox-file]   (defaults: first-mail.pdf, sample.pst)
using System;
using System.IO;
using access_o365;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Microsoft.Exchange.WebServices.Data;
using miritia;

class Program
{
    static MapiMessage firstMail;

    static void Main(string[] args)
    {
        string pdfPath = Path.GetFullPath(args.Length > 0 ? args[0] : "first-mail.pdf");
        string mailbox = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.pst");
        var lib = new O365_Lib(new ExchangeService(), new AccessParameters());
        using (PersonalStorage pst = PersonalStorage.FromFile(mailbox))
        {
            Import(lib, pst, pst.RootFolder, "");
        }
        if (firstMail != null)
        {
            new PDFCreator().CreatePDFFromHTMLFile(firstMail, pdfPath);
            string emlPath = Path.ChangeExtension(pdfPath, ".eml");
            firstMail.Save(emlPath, SaveOptions.DefaultEml);
            new PDFCreator().CreatePDFFromHTMLFile(MailMessage.Load(emlPath), emlPath + ".pdf");
            Console.WriteLine("PDF: " + pdfPath + (File.Exists(pdfPath) ? "" : " was not written"));
        }
    }

    static void Import(O365_Lib lib, PersonalStorage pst, FolderInfo parent, string parentPath)
    {
        foreach (FolderInfo folder in parent.GetSubFolders())
        {
            string path = parentPath == "" ? folder.DisplayName : parentPath + "\\" + folder.DisplayName;
            Folder target = lib.InitFolderPathID(path, folder.ContainerClass);
            Console.WriteLine("Folder " + path + " -> " + target.DisplayName + " (" + target.FolderClass + ")");
            foreach (MessageInfo info in folder.GetContents(false))
            {
                MapiMessage message = pst.ExtractMessage(info);
                Console.WriteLine("  import " + message.MessageClass + " \"" + message.Subject + "\": " + lib.ImportOffice365Server(message.MessageClass, message));
                if (firstMail == null && message.MessageClass == "IPM.Note")
                {
                    firstMail = message;
                }
            }
            foreach (Item item in lib.getItemsList(target.Id))
            {
                Console.WriteLine("  item " + item.ItemClass + " \"" + item.Subject + "\"");
            }
            Import(lib, pst, folder, path);
        }
    }
}
