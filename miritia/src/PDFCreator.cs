/*
 * Turns an Aspose.Email message into a PDF by way of a temporary HTML file. The
 * `CreatePDFFromHTMLFile` overloads take either a `MailMessage` or a `MapiMessage` and run the
 * same steps. Each builds an HTML header paragraph from the sender, date, recipients, subject and
 * attachment names, saving each attachment into `tempPath` along the way. It then saves the
 * message body as HTML, puts the header in front with `prepend`, and runs the executable found by
 * `get_exe_path` with the HTML file and the output name. Afterwards it deletes the temporary HTML
 * file and the saved attachments; `tempPath` is set on first use and kept for later calls.
 */
using Aspose.Email;
using Aspose.Email.Mapi;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using Process = System.Diagnostics.Process;
namespace miritia
{
    public class PDFCreator
    {
        /// <summary>
        /// Folder for the temporary HTML file and the saved attachments; when null or empty, either
        /// conversion method sets it to the system temp folder and it keeps that value afterwards.
        /// </summary>
        public string tempPath { get; set; }

        public string GetFormNumber()
        {
            // A fresh GUID supplies 16 random bytes, read below as four 32-bit words.
            byte[] b = Guid.NewGuid().ToByteArray();
            // XOR folds the four words into one, for example words 0x1, 0x2, 0x4 and 0x8 give 0xF.
            UInt32 temp = (BitConverter.ToUInt32(b, 0)
                   ^ BitConverter.ToUInt32(b, 4)
                   ^ BitConverter.ToUInt32(b, 8)
                   ^ BitConverter.ToUInt32(b, 12));
            // Hex is written without zero padding, so the name is 1 to 8 characters (0xF gives
            // "F"); it becomes the temporary HTML file name.
            return temp.ToString("X");
        }

        /// <summary>
        /// Joins the recipients of one MAPI type (To, Cc or Bcc) with commas, each written as "Name
        /// [address]", or as just the name or the address when only one is present.
        /// </summary>
        public string GetReciepent(MapiMessage message, MapiRecipientType type)
        {
            string reciepent = "";
            try
            {
                foreach (MapiRecipient item in message.Recipients)
                {

                    if (item.RecipientType == type)
                    {
                        if (!string.IsNullOrEmpty(item.DisplayName) && !string.IsNullOrEmpty(item.EmailAddress))
                        {
                            // For example, recipients "Ann" with "a@x" and a bare "b@y" build "Ann
                            // [a@x],b@y,", and the trailing comma is cut below.
                            reciepent = reciepent + item.DisplayName + " [" + item.EmailAddress + "]";
                        }
                        else if (!string.IsNullOrEmpty(item.DisplayName))
                        {
                            reciepent = reciepent + item.DisplayName;
                        }
                        else if (!string.IsNullOrEmpty(item.EmailAddress))
                        {
                            reciepent = reciepent + item.EmailAddress;
                        }
                        // A recipient with neither a name nor an address still adds a comma,
                        // giving an empty entry between commas.
                        reciepent = reciepent + ",";
                    }
                }
                // The check is length greater than 1, so a lone "," from a single empty recipient
                // is not trimmed and is returned as ",".
                if (reciepent.Length > 1)
                {
                    reciepent = reciepent.Substring(0, reciepent.Length - 1);
                }
            }
            catch
            { }
            return reciepent;
        }

        /// <summary>
        /// Same joining rules as the MAPI overload, for every address in a `MailMessage` address
        /// collection.
        /// </summary>
        public string GetReciepent(MailAddressCollection address)
        {
            string reciepent = "";
            try
            {
                foreach (MailAddress item in address)
                {
                    if (!string.IsNullOrEmpty(item.DisplayName) && !string.IsNullOrEmpty(item.Address))
                    {
                        reciepent = reciepent + item.DisplayName + " [" + item.Address + "]";
                    }
                    else if (!string.IsNullOrEmpty(item.DisplayName))
                    {
                        reciepent = reciepent + item.DisplayName;
                    }
                    else if (!string.IsNullOrEmpty(item.Address))
                    {
                        reciepent = reciepent + item.Address;
                    }
                    reciepent = reciepent + ",";
                }
                if (reciepent.Length > 1)
                {
                    reciepent = reciepent.Substring(0, reciepent.Length - 1);
                }
            }
            catch { }
            return reciepent;
        }

        /// <summary>
        /// Writes a PDF for a `MailMessage` to `FileName`; every exception is caught inside, so the
        /// caller gets no error when a step fails.
        /// </summary>
        public void CreatePDFFromHTMLFile(MailMessage message, string FileName)
        {
            try
            {
                if (string.IsNullOrEmpty(tempPath))
                {
                    tempPath = System.IO.Path.GetTempPath();
                }
                // The random hex name from `GetFormNumber` lets several conversions share one temp
                // folder.
                string tempFile = System.IO.Path.Combine(tempPath, GetFormNumber() + ".html");
                string messageSummaryData = @"<p style=""background-color: #fff; color:#000; line-height:25px; font-family: verdana, Times, serif; font-size:12px; padding-top:8px; border-bottom: 1px solid #000;"">";
                try
                {
                    // Header fields go through `HtmlEncode` so that characters such as < and & in
                    // names and subjects show as text rather than markup.
                    messageSummaryData += "<b>From:</b> " + System.Net.WebUtility.HtmlEncode(message.From.DisplayName);
                    if (!string.IsNullOrEmpty(message.From.Address))
                    {
                        messageSummaryData = messageSummaryData + " [" + System.Net.WebUtility.HtmlEncode(message.From.Address) + "]<br>" + System.Environment.NewLine;
                    }
                    else
                    {
                        messageSummaryData += "<br>" + System.Environment.NewLine; ;
                    }
                    // The date is formatted with the current culture and is not HTML-encoded.
                    messageSummaryData += "<b>Date:</b> " + message.Date.ToString() + "<br>" + System.Environment.NewLine;
                    messageSummaryData += "<b>To:</b> " + System.Net.WebUtility.HtmlEncode(GetReciepent(message.To)) + "<br>" + System.Environment.NewLine;
                    // `GetReciepent` runs once for the test and once more for the text, and the Cc
                    // line is left out when it returns an empty string.
                    if (!string.IsNullOrEmpty(GetReciepent(message.CC)))
                    {
                        messageSummaryData += "<b>Cc:</b> " + System.Net.WebUtility.HtmlEncode(GetReciepent(message.CC)) + "<br>" + System.Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(GetReciepent(message.Bcc)))
                    {
                        messageSummaryData += "<b>Bcc:</b> " + System.Net.WebUtility.HtmlEncode(GetReciepent(message.Bcc)) + "<br>" + System.Environment.NewLine;
                    }
                    messageSummaryData += "<b>Subject:</b> " + System.Net.WebUtility.HtmlEncode(message.Subject) + "<br>" + System.Environment.NewLine;
                    try
                    {
                        if (message.Attachments != null && message.Attachments.Count > 0)
                        {
                            messageSummaryData += "<b>Att:</b> ";
                            // Each attachment is listed in the header and saved into `tempPath`
                            // under its bare file name. `GetFileName` strips any folder part of
                            // the name.
                            foreach (var item in message.Attachments)
                            {
                                messageSummaryData += System.Net.WebUtility.HtmlEncode(item.Name) + "; ";
                                string path = System.IO.Path.Combine(tempPath, System.IO.Path.GetFileName(item.Name));
                                item.Save(path);
                            }
                            messageSummaryData += "<br>" + System.Environment.NewLine;
                        }
                    }
                    catch { }
                }
                catch
                { }
                // The header paragraph is closed even when building it stopped early on an
                // exception.
                messageSummaryData += "</p><br>" + System.Environment.NewLine;
                try
                {
                    try
                    {
                        // Saves the message as HTML into the temp file; the header is put in front
                        // only when that file exists.
                        message.Save(tempFile, SaveOptions.CreateSaveOptions(MailMessageSaveType.HtmlFormat));
                        if (File.Exists(tempFile))
                        {
                            prepend(messageSummaryData, tempFile);
                        }
                    }
                    catch { }
                    // `get_exe_path` returns null when the executable is absent, and `File.Exists`
                    // returns false for null, so conversion is skipped and only the cleanup runs.
                    string exePath = get_exe_path();
                    if (System.IO.File.Exists(exePath))
                    {
                        ProcessStartInfo procStartInfo = new ProcessStartInfo();
                        procStartInfo.FileName = exePath;
                        // The child runs hidden, with the system folder as its working directory
                        // and without the shell.
                        procStartInfo.WorkingDirectory = Environment.SystemDirectory;
                        procStartInfo.UseShellExecute = false;
                        procStartInfo.CreateNoWindow = true;
                        procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        // Both paths are wrapped in double quotes so that spaces in them do not
                        // split the argument list.
                        procStartInfo.Arguments = "\"" + tempFile + "\" \"" + FileName + "\"";
                        using (var process = System.Diagnostics.Process.Start(procStartInfo))
                        {
                            // Waiting for the process to exit means the temp files are not deleted
                            // while the child may still be reading them.
                            process.WaitForExit();
                        }
                    }
                    File.Delete(tempFile);
                    // Deletes the attachment copies made above, rebuilding each path from the same
                    // bare file name.
                    foreach (var item in message.Attachments)
                    {
                        File.Delete(System.IO.Path.Combine(tempPath, System.IO.Path.GetFileName(item.Name)));
                    }
                }
                catch (Exception)
                {
                    File.Delete(tempFile);
                }

            }
            catch (Exception ex)
            {

            }
            finally
            { }
        }

        /// <summary>
        /// Appends a relative path one segment at a time, accepting both "\" and "/" as separators
        /// and dropping empty segments. For example, "a//b\c" turns into three `Path.Combine`
        /// steps, giving `sourcePath`\a\b\c.
        /// </summary>
        private static String PathCombine(String sourcePath, String append)
        {
            if (!String.IsNullOrEmpty(append))
            {
                foreach (String item in append.Split(new String[] { "\\", "/" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!String.IsNullOrEmpty(item))
                    {
                        sourcePath = System.IO.Path.Combine(sourcePath, item);
                    }
                }
            }
            return sourcePath;
        }

        /// <summary>
        /// Looks for the converter executable in the application's startup folder and returns its
        /// full path, or null when the file is not there or the lookup throws.
        /// </summary>
        private string get_exe_path()
        {
            try
            {
                string ExePath = PathCombine(Application.StartupPath, "wkhtmltopdf.exe");
                if (System.IO.File.Exists(ExePath))
                { return ExePath; }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Returns a new array holding all of `first` followed by all of `second`, so the result
        /// length is the sum of both lengths.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }

       /// <summary>
       /// Rewrites `file` with `text` placed before its current bytes; an empty file is left
       /// unchanged, and any I/O exception is swallowed.
       /// </summary>
       public void prepend(string text, string file)
        {
            try
            {
                // `Encoding.Default` turns the header into bytes that are written raw before the
                // saved HTML, with no encoding conversion between the two parts.
                byte[] textBytes = Encoding.Default.GetBytes(text);

                // read existing file
                byte[] existingBytes = File.ReadAllBytes(file);
                if (existingBytes.Count() > 0)
                {
                    File.WriteAllBytes(file, Combine(textBytes, existingBytes));
                }
            }
            catch { }
        }

        /// <summary>
        /// Same pipeline as the `MailMessage` overload, but it reads the MAPI sender, delivery
        /// time, recipient types and attachment file names.
        /// </summary>
        public void CreatePDFFromHTMLFile(MapiMessage message, string FileName)
        {
            try
            {
                if (string.IsNullOrEmpty(tempPath))
                {
                    tempPath = System.IO.Path.GetTempPath();
                }
                string tempFile = System.IO.Path.Combine(tempPath, GetFormNumber() + ".html");
                string messageSummaryData = @"<p style=""background-color: #fff; color:#000;line-height:25px; font-family: verdana, Times, serif; font-size:12px; padding-top:8px; border-bottom: 1px solid #000;"">";
                try
                {
                    messageSummaryData += "<b>From:</b> " + System.Net.WebUtility.HtmlEncode(message.SenderName);
                    if (!string.IsNullOrEmpty(message.SenderEmailAddress))
                    {
                        messageSummaryData = messageSummaryData + " [" + System.Net.WebUtility.HtmlEncode(message.SenderEmailAddress) + "]<br>" + System.Environment.NewLine;
                    }
                    else
                    {
                        messageSummaryData += "<br>" + System.Environment.NewLine; ;
                    }
                    // The delivery time gives the Date line, formatted with the current culture
                    // and not HTML-encoded.
                    messageSummaryData += "<b>Date:</b> " + message.DeliveryTime.ToString() + "<br>" + System.Environment.NewLine;
                    // Recipients are picked from the message by MAPI type, one `GetReciepent` call
                    // per line.
                    messageSummaryData += "<b>To:</b> " + System.Net.WebUtility.HtmlEncode(GetReciepent(message, MapiRecipientType.MAPI_TO)) + "<br>" + System.Environment.NewLine;
                    if (!string.IsNullOrEmpty(GetReciepent(message, MapiRecipientType.MAPI_CC)))
                    {
                        messageSummaryData += "<b>Cc:</b> " + System.Net.WebUtility.HtmlEncode(GetReciepent(message, MapiRecipientType.MAPI_CC)) + "<br>" + System.Environment.NewLine;
                    }
                    if (!string.IsNullOrEmpty(GetReciepent(message, MapiRecipientType.MAPI_BCC)))
                    {
                        messageSummaryData += "<b>Bcc:</b> " + System.Net.WebUtility.HtmlEncode(GetReciepent(message, MapiRecipientType.MAPI_BCC)) + "<br>" + System.Environment.NewLine;
                    }
                    messageSummaryData += "<b>Subject:</b> " + System.Net.WebUtility.HtmlEncode(message.Subject) + "<br>" + System.Environment.NewLine;
                    try
                    {
                        if (message.Attachments != null && message.Attachments.Count > 0)
                        {
                            messageSummaryData += "<b>Att:</b> ";
                            // Each attachment is saved under the bare form of its `FileName`, and
                            // cleanup below uses the same bare name to delete it.
                            foreach (MapiAttachment item in message.Attachments)
                            {
                                messageSummaryData += System.Net.WebUtility.HtmlEncode(item.FileName) + "; ";
                                string path = System.IO.Path.Combine(tempPath, System.IO.Path.GetFileName(item.FileName));
                                item.Save(path);
                            }
                            messageSummaryData += "<br>" + System.Environment.NewLine;
                        }
                    }
                    catch { }
                }
                catch
                { }
                messageSummaryData += "</p><br>" + System.Environment.NewLine;
                try
                {
                    try
                    {
                        // The MAPI message is saved with the same HTML save options as the
                        // `MailMessage` overload before the header is put in front.
                        message.Save(tempFile, SaveOptions.CreateSaveOptions(MailMessageSaveType.HtmlFormat));
                        if (File.Exists(tempFile))
                        {
                            prepend(messageSummaryData, tempFile);
                        }
                    }
                    catch { }
                    string exePath = get_exe_path();
                    if (File.Exists(exePath))
                    {
                        ProcessStartInfo procStartInfo = new ProcessStartInfo();
                        procStartInfo.FileName = exePath;
                        procStartInfo.WorkingDirectory = Environment.SystemDirectory;
                        procStartInfo.UseShellExecute = false;
                        procStartInfo.CreateNoWindow = true;
                        procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        procStartInfo.Arguments = "\"" + tempFile + "\" \"" + FileName + "\"";   
                        using (var process = System.Diagnostics.Process.Start(procStartInfo))
                        {
                            process.WaitForExit();  
                        }                       
                    }
                    File.Delete(tempFile);
                    // Attachment copies are deleted only after the external process has exited and
                    // the HTML file has been removed.
                    foreach (MapiAttachment item in message.Attachments)
                    {
                        File.Delete(System.IO.Path.Combine(tempPath, System.IO.Path.GetFileName(item.FileName)));
                    }
                }
                catch (Exception) {
                    File.Delete(tempFile);
                }    
            }
            catch (Exception ex)
            {

            }
            finally
            {}
        }
    }
}
