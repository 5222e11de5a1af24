/*
 * Copies mail, contact, calendar, task and note items that the Aspose MAPI library has read into
 * folders of an Exchange mailbox through Exchange Web Services, and lists the items already in a
 * folder page by page. A caller first resolves or creates the target folder with InitFolderPathID,
 * which stores it in EWS_CurrentFolder. ImportOffice365Server then reads each item's class and
 * hands the message to the matching Import method, which builds an EWS item on the shared
 * exservices connection and saves it into that folder. The Import methods report their outcome as
 * a string such as "success" or a message starting with "error" and do not throw, while the folder
 * and listing methods let exceptions propagate. When currentmailbox is set, folder lookups address
 * that mailbox instead of the connection's default mailbox.
 */
using access_o365;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace miritia
{
    /// <summary>
    /// One instance holds one EWS connection plus the current target folders, and its methods read
    /// and overwrite those properties, so changing currentmailbox or EWS_CurrentFolder affects
    /// every later import made through the same instance.
    /// </summary>
    public class O365_Lib
    {
        public String accout_type { get; set; }
        /// <summary>
        /// Mailbox to address in CreateFolder: when null or empty, folders are bound in the
        /// connection's default mailbox; otherwise FolderIds are built that name this mailbox
        /// explicitly.
        /// </summary>
        public String currentmailbox { get; set; }
        /// <summary>
        /// Shared connection that every import and lookup here uses, except ImportActivityItems,
        /// which is given its own service as a parameter.
        /// </summary>
        public ExchangeService exservices { get; set; }
        public AccessParameters _access_paramiter { get; set; }
        public bool connecting_thread { get; set; }
        public List<String> MailBoxList { get; set; }
        public String LocalSourceStore { get; set; }
        public string productCode { get; set; }
        /// <summary>
        /// Directory for the intermediate .eml file written by ImportMailItems; if empty it is
        /// filled with the system temp path on first use and kept from then on.
        /// </summary>
        public string tempPath { get; set; }
        /// <summary>
        /// Target folder for ImportOffice365Server; while it is null that method returns an empty
        /// string and imports nothing. InitFolderPathID sets it, so call that first.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.Folder EWS_CurrentFolder { get; set; }
        /// <summary>
        /// Set by CreateFolder when the requested path contains "contact"; the calendar and task
        /// properties below are set the same way for "calendar" and "task" paths.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.Folder EWS_ContactCurrentFolder { get; set; }
        public Microsoft.Exchange.WebServices.Data.Folder EWS_CalendarCurrentFolder { get; set; }
        public Microsoft.Exchange.WebServices.Data.Folder EWS_TaskCurrentFolder { get; set; }
        public Microsoft.Exchange.WebServices.Data.Folder EWS_NotesCurrentFolder { get; set; }
        /// <summary>
        /// Leaves currentmailbox null, so CreateFolder works against the connection's default
        /// mailbox.
        /// </summary>
        public O365_Lib(Microsoft.Exchange.WebServices.Data.ExchangeService ews, AccessParameters _ews_paramiter)
        {
            this.exservices = ews;
            this._access_paramiter = _ews_paramiter;
        }

        /// <summary>
        /// Same as the two-argument constructor, but folder lookups in CreateFolder target the
        /// given mailbox.
        /// </summary>
        public O365_Lib(Microsoft.Exchange.WebServices.Data.ExchangeService ews, AccessParameters _ews_paramiter,string mailbox)
        {
            this.exservices = ews;
            this._access_paramiter = _ews_paramiter;
            this.currentmailbox = mailbox;
        }

        /// <summary>
        /// Returns every item in the folder by requesting pages of pageSize items and moving the
        /// offset forward until the server reports no more. A null folder id gives an empty list,
        /// and any EWS error is rethrown to the caller.
        /// </summary>
        public List<Item> getItemsList(Microsoft.Exchange.WebServices.Data.FolderId _folderid, int pageSize = 1000)
        {
            List<Item> itemsList = new List<Item>();
            try
            {

                if (_folderid != null)
                {
                    bool n = true;
                    // The offset starts at 0 and counts from the beginning of the folder, so each
                    // page is addressed by absolute position.
                    ItemView view = new ItemView(pageSize, 0, OffsetBasePoint.Beginning);
                    // Every page asks for the first-class property set, so the returned items
                    // carry those properties without a separate load call.
                    view.PropertySet = PropertySet.FirstClassProperties;
                    while (n)
                    {
                        FindItemsResults<Item> _results = exservices.FindItems(_folderid, view);
                        foreach (Item item in _results.Items)
                        {
                            itemsList.Add(item);
                        }

                        // Paging example with pageSize 1000 and 2500 items: offsets 0 and 1000
                        // each return 1000 items with MoreAvailable true, offset 2000 returns 500
                        // with MoreAvailable false, and the loop ends.
                        n = _results.MoreAvailable;
                        if (n)
                        {
                            view.Offset += pageSize;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Rethrowing keeps the original exception, so callers see the EWS failure instead
                // of a partial list.
                throw;
            }
            return itemsList;
        }

        /// <summary>
        /// Same paging as the other overload, but after each added item it writes the running count
        /// into the given label, when one is supplied, so a form can show progress.
        /// </summary>
        public List<Item> getItemsList(Microsoft.Exchange.WebServices.Data.FolderId _folderid,Label _label, int pageSize = 1000)
        {
            long count;
            List<Item> itemsList = new List<Item>();
            try
            {

                if (_folderid != null)
                {
                    bool n = true;
                    ItemView view = new ItemView(pageSize, 0, OffsetBasePoint.Beginning);
                    view.PropertySet = PropertySet.FirstClassProperties;
                    count = 0;
                    while (n)
                    {
                        FindItemsResults<Item> _results = exservices.FindItems(_folderid, view);
                        foreach (Item item in _results.Items)
                        {
                            itemsList.Add(item);
                            count++;
                            if (_label != null)
                            {
                                // When called from a worker thread, Invoke runs the update on the
                                // label's UI thread and waits for it to finish, so the loop pauses
                                // once per item until the UI thread handles the update.
                                if (_label.InvokeRequired)
                                {
                                    _label.Invoke((MethodInvoker)delegate
                                    {
                                        _label.Text = "Please wait loading items index - " + count.ToString();
                                        // Refresh repaints the label at once instead of waiting
                                        // for the next paint message, which keeps the count moving
                                        // during a long synchronous load on the UI thread.
                                        _label.Refresh();
                                    });
                                }
                                else
                                {
                                    _label.Text = "Please wait loading items index - " + count.ToString();
                                    _label.Refresh();
                                }
                            }
                        }

                        n = _results.MoreAvailable;
                        if (n)
                        {
                            view.Offset += pageSize;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw;
            }
            return itemsList;
        }

        /// <summary>
        /// Imports one message into EWS_CurrentFolder, choosing the import method from the item
        /// class string. Both the IPF folder-class and IPM item-class spellings are accepted for
        /// each type. Any class not matched falls through to the mail import. The result is the
        /// chosen method's status string, "error: " plus a message if anything throws, or an empty
        /// string when no folder is set or the converted item is null.
        /// </summary>
        public string ImportOffice365Server(string itemType, Aspose.Email.Mapi.MapiMessage message)
        {
            string resultStatus = "";
            try
            {
                if (this.EWS_CurrentFolder != null)
                {
                    try
                    {
                        if (itemType == "IPF.Note" || itemType == "IPM.Note")
                        {
                            resultStatus = ImportMailItems(EWS_CurrentFolder.Id, message);
                        }
                        else if (itemType == "IPF.Contact" || itemType == "IPM.Contact")
                        {
                           // The explicit cast throws when ToMapiMessageItem returns a different
                           // MAPI type; the exception is caught below and becomes an "error: "
                           // result.
                           Aspose.Email.Mapi.MapiContact _contact = (Aspose.Email.Mapi.MapiContact)message.ToMapiMessageItem();
                            if (_contact != null)
                            {
                                resultStatus = ImportContactItems(EWS_CurrentFolder.Id, _contact);
                            }
                        }
                        else if (itemType == "IPF.Appointment" || itemType == "IPM.Appointment" || itemType.ToLower().Contains("meeting"))
                        {
                            // Reached for the appointment classes and for any class whose
                            // lower-cased text contains "meeting", for example
                            // "IPM.Schedule.Meeting.Request", all of which are converted to a
                            // MapiCalendar.
                            Aspose.Email.Mapi.MapiCalendar _appointmnet = (Aspose.Email.Mapi.MapiCalendar)message.ToMapiMessageItem();
                            if (_appointmnet != null)
                            {
                                resultStatus = ImportAppointmentItems(EWS_CurrentFolder.Id, _appointmnet);
                            }
                        }
                        else if (itemType == "IPF.Task" || itemType == "IPM.Task")
                        {
                            Aspose.Email.Mapi.MapiTask _task = (Aspose.Email.Mapi.MapiTask)message.ToMapiMessageItem();
                            if (_task != null)
                            {
                                resultStatus = ImportTaskItems(EWS_CurrentFolder.Id, _task);

                            }
                        }
                        else
                        {
                            // Unrecognised classes are saved as mail through their MIME content,
                            // so items of other types still reach the server in some form.
                            resultStatus = ImportMailItems(EWS_CurrentFolder.Id, message);
                        }
                    }
                    catch(Exception ex)
                    {
                        // If itemType is null, the ToLower call in the appointment test throws,
                        // and the result becomes an "error: " message here.
                        resultStatus  = "error: " + ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                resultStatus = "error: " + ex.Message;
            }
            return resultStatus;
        }
        /// <summary>
        /// Builds an EWS Contact field by field from the MAPI contact and saves it into the given
        /// folder. Field groups sit in separate try blocks with empty catches, so an exception
        /// inside one group drops the rest of that group, but the contact is still saved with
        /// whatever was set before. Returns "success" or "error: " plus the message from Save.
        /// </summary>
        public String ImportContactItems(Microsoft.Exchange.WebServices.Data.FolderId folder, Aspose.Email.Mapi.MapiContact mContact)
        {
            try
            {
                Microsoft.Exchange.WebServices.Data.Contact contact = new Microsoft.Exchange.WebServices.Data.Contact(this.exservices);
                // The three address entries and three email entries are created up front and only
                // attached to the contact after their parts have been filled in.
                PhysicalAddressEntry homeAddress = new PhysicalAddressEntry();
                PhysicalAddressEntry workAddress = new PhysicalAddressEntry();
                PhysicalAddressEntry otherAddress = new PhysicalAddressEntry();
                EmailAddress email1 = new EmailAddress();
                EmailAddress email2 = new EmailAddress();
                EmailAddress email3 = new EmailAddress();
                // A null NameInfo skips the name fields here, but Initials and Nickname are read
                // again from NameInfo in the telephone block further down.
                if (mContact.NameInfo != null)
                {
                   String FullName = mContact.NameInfo.DisplayName;
                    if (!string.IsNullOrEmpty(FullName))
                    {
                        try
                        {
                            contact.DisplayName = FullName;
                        }
                        catch { }
                        

                    }
                    try
                    {
                        if(mContact.NameInfo.GivenName != null)
                        {
                            contact.GivenName = mContact.NameInfo.GivenName;

                        }
                        if (mContact.NameInfo.MiddleName != null)
                        {
                            contact.MiddleName = mContact.NameInfo.MiddleName;
                        }
                        if (mContact.NameInfo.Surname != null)
                        {
                            contact.Surname = mContact.NameInfo.Surname;
                        }
                    }
                    catch { }
                }
                try
                {
                    if (mContact.ProfessionalInfo != null)
                    {
                        if (mContact.ProfessionalInfo.CompanyName != null)
                        {
                            String CompanyName = mContact.ProfessionalInfo.CompanyName;
                            if (!string.IsNullOrEmpty(CompanyName))
                            {
                                contact.CompanyName = CompanyName;
                            }
                        }
                        if (mContact.ProfessionalInfo.DepartmentName != null)
                        {
                            String DepartmentName = mContact.ProfessionalInfo.DepartmentName;
                            if (!string.IsNullOrEmpty(DepartmentName))
                            {
                                contact.Department = DepartmentName;
                            }
                        }
                        if (mContact.ProfessionalInfo.ManagerName != null)
                        {
                            String ManagerName = mContact.ProfessionalInfo.ManagerName;
                            if (!string.IsNullOrEmpty(ManagerName))
                            {
                                contact.Manager = ManagerName;
                            }
                        }
                        if (mContact.ProfessionalInfo.OfficeLocation != null)
                        {
                            String OfficeLocation = mContact.ProfessionalInfo.OfficeLocation;
                            if (!string.IsNullOrEmpty(OfficeLocation))
                            {
                                contact.OfficeLocation = OfficeLocation;
                            }
                        }
                        if (mContact.ProfessionalInfo.Profession != null)
                        {
                            String Profession = mContact.ProfessionalInfo.Profession;
                            if (!string.IsNullOrEmpty(Profession))
                            {
                                contact.Profession = Profession;
                            }
                        }
                        if (mContact.ProfessionalInfo.Title != null)
                        {
                            String Title = mContact.ProfessionalInfo.Title;
                            if (!string.IsNullOrEmpty(Title))
                            {
                                contact.JobTitle = Title;
                            }
                        }
                        if (mContact.ProfessionalInfo.Assistant != null)
                        {
                            String Assistant = mContact.ProfessionalInfo.Assistant;
                            if (!string.IsNullOrEmpty(Assistant))
                            {
                                contact.AssistantName = Assistant;
                            }
                        }
                    }
                    if (mContact.PersonalInfo != null)
                    {
                        if (mContact.PersonalInfo.BusinessHomePage != null)
                        {
                            String HomePage = mContact.PersonalInfo.BusinessHomePage;
                            if (!string.IsNullOrEmpty(HomePage))
                            {
                                contact.BusinessHomePage = HomePage;
                            }
                        }
                        if (mContact.PersonalInfo.SpouseName != null)
                        {
                            String SpouseName = mContact.PersonalInfo.SpouseName;
                            if (!string.IsNullOrEmpty(SpouseName))
                            {
                                contact.SpouseName = SpouseName;

                            }
                        }
                    }
                    if (mContact.PhysicalAddresses != null)
                    {
                        if (mContact.PhysicalAddresses.HomeAddress != null)
                        {
                            // The generic Address value is written to Street first, and a
                            // non-empty Street value below then overwrites it, so Street takes
                            // precedence when both are present.
                            if(mContact.PhysicalAddresses.HomeAddress.Address != null)
                            {
                                String _address = mContact.PhysicalAddresses.HomeAddress.Address;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    homeAddress.Street = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.HomeAddress.City != null)
                            {
                                String _address = mContact.PhysicalAddresses.HomeAddress.City;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    homeAddress.City = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.HomeAddress.Country != null)
                            {
                                String _address = mContact.PhysicalAddresses.HomeAddress.Country;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    homeAddress.CountryOrRegion = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.HomeAddress.CountryCode != null)
                            {
                                String _address = mContact.PhysicalAddresses.HomeAddress.CountryCode;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    // The country code fills CountryOrRegion only when no Country
                                    // value was set just above; for the work and other addresses
                                    // the country code is not read.
                                    homeAddress.CountryOrRegion = homeAddress.CountryOrRegion ?? _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.HomeAddress.PostalCode != null)
                            {
                                String _address = mContact.PhysicalAddresses.HomeAddress.PostalCode;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    homeAddress.PostalCode = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.HomeAddress.StateOrProvince != null)
                            {
                                String _address = mContact.PhysicalAddresses.HomeAddress.StateOrProvince;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    homeAddress.State = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.HomeAddress.Street != null)
                            {
                                String _address = mContact.PhysicalAddresses.HomeAddress.Street;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    homeAddress.Street = _address;
                                }
                            }
                        }
                        if (mContact.PhysicalAddresses.WorkAddress != null)
                        {
                            if (mContact.PhysicalAddresses.WorkAddress.Address != null)
                            {
                                String _address = mContact.PhysicalAddresses.WorkAddress.Address;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    workAddress.Street = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.WorkAddress.City != null)
                            {
                                String _address = mContact.PhysicalAddresses.WorkAddress.City;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    workAddress.City = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.WorkAddress.Country != null)
                            {
                                String _address = mContact.PhysicalAddresses.WorkAddress.Country;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    workAddress.CountryOrRegion = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.WorkAddress.PostalCode != null)
                            {
                                String _address = mContact.PhysicalAddresses.WorkAddress.PostalCode;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    workAddress.PostalCode = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.WorkAddress.StateOrProvince != null)
                            {
                                String _address = mContact.PhysicalAddresses.WorkAddress.StateOrProvince;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    workAddress.State = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.WorkAddress.Street != null)
                            {
                                String _address = mContact.PhysicalAddresses.WorkAddress.Street;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    workAddress.Street = _address;
                                }
                            }
                        }
                        if (mContact.PhysicalAddresses.OtherAddress != null)
                        {
                            if (mContact.PhysicalAddresses.OtherAddress.Address != null)
                            {
                                String _address = mContact.PhysicalAddresses.OtherAddress.Address;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    otherAddress.Street = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.OtherAddress.City != null)
                            {
                                String _address = mContact.PhysicalAddresses.OtherAddress.City;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    otherAddress.City = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.OtherAddress.Country != null)
                            {
                                String _address = mContact.PhysicalAddresses.OtherAddress.Country;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    otherAddress.CountryOrRegion = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.OtherAddress.PostalCode != null)
                            {
                                String _address = mContact.PhysicalAddresses.OtherAddress.PostalCode;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    otherAddress.PostalCode = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.OtherAddress.StateOrProvince != null)
                            {
                                String _address = mContact.PhysicalAddresses.OtherAddress.StateOrProvince;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    otherAddress.State = _address;
                                }
                            }
                            if (mContact.PhysicalAddresses.OtherAddress.Street != null)
                            {
                                String _address = mContact.PhysicalAddresses.OtherAddress.Street;
                                if (!string.IsNullOrEmpty(_address))
                                {
                                    otherAddress.Street = _address;
                                }
                            }
                        }

						// All three address entries are attached whenever PhysicalAddresses is
						// non-null, including entries that received no values at all.
						contact.PhysicalAddresses[PhysicalAddressKey.Home] = homeAddress;
						contact.PhysicalAddresses[PhysicalAddressKey.Business] = workAddress;
						contact.PhysicalAddresses[PhysicalAddressKey.Other] = otherAddress;
					}
                }
                catch { }
                // All three email entries are read before any is attached, so an exception while
                // reading any of them, such as a null Email2, skips the assignments at the end of
                // this block and no email address is stored.
                try
                {
                    bool isEmai1 = false;
                    String name1 = mContact.ElectronicAddresses.Email1.DisplayName;
                    if (!string.IsNullOrEmpty(name1))
                    {
                        email1.Name = name1;
                        isEmai1 = true;
                    }
                    String address1 = mContact.ElectronicAddresses.Email1.EmailAddress;
                    if (!string.IsNullOrEmpty(address1))
                    {
                        email1.Address = address1;
                        isEmai1 = true;
                    }
                    bool isEmai2 = false;
                    String name2 = mContact.ElectronicAddresses.Email2.DisplayName;
                    if (!string.IsNullOrEmpty(name2))
                    {
                        email2.Name = name2;
                        isEmai2 = true;
                    }
                    String address2 = mContact.ElectronicAddresses.Email2.EmailAddress;
                    if (!string.IsNullOrEmpty(address2))
                    {
                        email2.Address = address2;
                        isEmai2 = true;
                    }

                    bool isEmai3 = false;
                    String name3 = mContact.ElectronicAddresses.Email3.DisplayName;
                    if (!string.IsNullOrEmpty(name3))
                    {
                        email3.Name = name3;
                        isEmai3 = true;
                    }
                    String address3 = mContact.ElectronicAddresses.Email3.EmailAddress;
                    if (!string.IsNullOrEmpty(address3))
                    {
                        email3.Address = address3;
                        isEmai3 = true;
                    }
                    // An entry is attached only when it has an address; an entry that has only a
                    // display name is dropped.
                    if (isEmai1 && email1.Address != null)
                    {
                        contact.EmailAddresses[EmailAddressKey.EmailAddress1] = email1;
                    }
                    if (isEmai2 && email2.Address != null)
                    {
                        contact.EmailAddresses[EmailAddressKey.EmailAddress2] = email2;
                    }
                    if (isEmai3 && email3.Address != null)
                    {
                        contact.EmailAddresses[EmailAddressKey.EmailAddress3] = email3;
                    }
                }
                catch { }
                // Besides phone numbers, this block also copies initials, nickname and body, so an
                // exception on any earlier read, such as a null Telephones object, leaves those
                // fields unset as well.
                try
                {
                    String _assistant = mContact.Telephones.AssistantTelephoneNumber;
                    if (!string.IsNullOrEmpty(_assistant))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.AssistantPhone] = _assistant;
                    }
                    String _busines2 = mContact.Telephones.Business2TelephoneNumber;
                    if (!string.IsNullOrEmpty(_busines2))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = _busines2;
                    }
                    String _busines = mContact.Telephones.BusinessTelephoneNumber;
                    if (!string.IsNullOrEmpty(_busines))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = _busines;
                    }
                    String _callback = mContact.Telephones.CallbackTelephoneNumber;
                    if (!string.IsNullOrEmpty(_callback))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.Callback] = _callback;
                    }
                    // Fax numbers are read from ElectronicAddresses, not from Telephones, but they
                    // are stored in the contact's phone number dictionary.
                    String _home_fax = mContact.ElectronicAddresses.HomeFax.FaxNumber;
                    if (!string.IsNullOrEmpty(_home_fax))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.HomeFax] = _home_fax;
                    }
                    String _business_fax = mContact.ElectronicAddresses.BusinessFax.FaxNumber;
                    if (!string.IsNullOrEmpty(_business_fax))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.BusinessFax] = _business_fax;
                    }
                    String _car = mContact.Telephones.CarTelephoneNumber;
                    if (!string.IsNullOrEmpty(_car))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.CarPhone] = _car;
                    }
                    String _company = mContact.Telephones.CompanyMainTelephoneNumber;
                    if (!string.IsNullOrEmpty(_company))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.CompanyMainPhone] = _company;
                    }
                    String _home2 = mContact.Telephones.Home2TelephoneNumber;
                    if (!string.IsNullOrEmpty(_home2))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.HomePhone2] = _home2;
                    }
                    String _home = mContact.Telephones.HomeTelephoneNumber;
                    if (!string.IsNullOrEmpty(_home))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.HomePhone] = _home;
                    }
                    String _isdn = mContact.Telephones.IsdnNumber;
                    if (!string.IsNullOrEmpty(_isdn))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.Isdn] = _isdn;
                    }
                    String _mobile = mContact.Telephones.MobileTelephoneNumber;
                    if (!string.IsNullOrEmpty(_mobile))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.MobilePhone] = _mobile;
                    }
                    String _other = mContact.Telephones.OtherTelephoneNumber;
                    if (!string.IsNullOrEmpty(_other))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.OtherTelephone] = _other;
                    }
                    String _pager = mContact.Telephones.PagerTelephoneNumber;
                    if (!string.IsNullOrEmpty(_pager))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.Pager] = _pager;
                    }
                    String _primary = mContact.Telephones.PrimaryTelephoneNumber;
                    if (!string.IsNullOrEmpty(_primary))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.PrimaryPhone] = _primary;
                    }
                    String _radio = mContact.Telephones.RadioTelephoneNumber;
                    if (!string.IsNullOrEmpty(_radio))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.RadioPhone] = _radio;
                    }
                    String _telex = mContact.Telephones.TelexNumber;
                    if (!string.IsNullOrEmpty(_telex))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.Telex] = _telex;
                    }
                    String _ttytdd = mContact.Telephones.TtyTddPhoneNumber;
                    if (!string.IsNullOrEmpty(_ttytdd))
                    {
                        contact.PhoneNumbers[PhoneNumberKey.TtyTddPhone] = _ttytdd;
                    }
                    String _initials = mContact.NameInfo.Initials;
                    if (!string.IsNullOrEmpty(_initials))
                    {
                        contact.Initials = _initials;
                    }
                    String _nickname = mContact.NameInfo.Nickname;
                    if (!string.IsNullOrEmpty(_nickname))
                    {
                        contact.NickName = _nickname;
                    }
                    String _body = mContact.Body;
                    if (!string.IsNullOrEmpty(_body))
                    {
                        contact.Body = _body;
                    }
                }
                catch { }
                // Save creates the contact in the target folder; any server error is returned as
                // text instead of being thrown.
                try
                {
                    contact.Save(folder);
                    return "success";
                }
                catch(Exception ex)
                {
                    return "error: " + ex.Message;
                }
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }
        /// <summary>
        /// Creates an appointment from raw MIME text. Returns "fail" without a reason when the text
        /// is null or empty, or when encoding or saving throws, because the exception is discarded.
        /// </summary>
        public String ImportAppointmentItems(Microsoft.Exchange.WebServices.Data.FolderId folder, String MimeContentData)
        {
            Microsoft.Exchange.WebServices.Data.Appointment appInfo = new Microsoft.Exchange.WebServices.Data.Appointment(this.exservices);
            try
            {

                if (!string.IsNullOrEmpty(MimeContentData))
                {
                    // The text is encoded as UTF-8 and labelled with the same character set, so
                    // the server decodes it with the charset it was encoded in.
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(MimeContentData);
                    appInfo.MimeContent = new Microsoft.Exchange.WebServices.Data.MimeContent("UTF-8", bytes);
                    appInfo.Save(folder);
                    return "success";
                }
            }
            catch (Exception ex) { }
            return "fail";
        }
        /// <summary>
        /// Builds an EWS appointment from a MAPI calendar item and saves it into the folder.
        /// Property copying is wrapped in one try with an empty catch, so a failure there still
        /// saves the appointment with the fields set so far. Returns "success" or "error: " plus
        /// the message.
        /// </summary>
        public String ImportAppointmentItems(Microsoft.Exchange.WebServices.Data.FolderId folder, Aspose.Email.Mapi.MapiCalendar mAppointment)
        {
            try
            {
                Appointment appInfo = new Appointment(this.exservices);
                try
                {
                    // The HTML body is preferred when present; otherwise the plain body is
                    // assigned, which the EWS library turns into a text body.
                    if (!string.IsNullOrEmpty(mAppointment.BodyHtml))
                    {
                        MessageBody _body = new MessageBody();
                        _body.BodyType = BodyType.HTML;
                        _body.Text = mAppointment.BodyHtml;
                        appInfo.Body = _body;
                    }
                    else
                    {
                        appInfo.Body = mAppointment.Body;
                    }
                    if (mAppointment.Attachments.Count > 0)
                    {
                        foreach (Aspose.Email.Mapi.MapiAttachment att in mAppointment.Attachments)
                        {
                            // Each attachment has its own try, so one that cannot be added is
                            // skipped and the remaining ones are still copied.
                            try
                            {
                                appInfo.Attachments.AddFileAttachment(att.FileName, att.BinaryData);
                            }
                            catch { }
                        }
                    }

                    // Start and End are checked through their string form, so an unset date such
                    // as DateTime.MinValue, whose year prints as 0001, is not written and the
                    // appointment keeps its default times.
                    if (validateTime(mAppointment.StartDate.ToString()))
                    {
                        appInfo.Start = mAppointment.StartDate;
                    }
                    if (validateTime(mAppointment.EndDate.ToString()))
                    {
                        appInfo.End = mAppointment.EndDate;
                    }
                    if (mAppointment.Subject != null)
                    {
                        appInfo.Subject = mAppointment.Subject;
                    }
                    if (mAppointment.Location != null)
                    {
                        appInfo.Location = mAppointment.Location;
                    }

                }
                catch { }
                try
                {
                    appInfo.Save(folder);
                    return "success";
                }
                catch (Exception ex)
                {
                    return "error: " + ex.Message;
                }
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns true when the string parses as a date under the current culture, and false for
        /// any string containing "0001" even if it would parse. For example, the string form of
        /// DateTime.MinValue contains the year 0001 and is rejected.
        /// </summary>
        public bool validateTime(String dateInString)
        {
            if (dateInString.Contains("0001")) //invalid date formate
            {
                return false;
            }
            DateTime dateValue;

            if (DateTime.TryParse(dateInString, out dateValue))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stores a MAPI note as an EWS EmailMessage whose item class is overwritten with the
        /// sticky-note class, so the server keeps it as a note item and not as mail. Returns
        /// "success" or "error: " plus the message.
        /// </summary>
        public String ImportStickyNoteItems(Microsoft.Exchange.WebServices.Data.FolderId folder, Aspose.Email.Mapi.MapiNote message)
        {
            try
            {
                Microsoft.Exchange.WebServices.Data.EmailMessage mailInfo = new Microsoft.Exchange.WebServices.Data.EmailMessage(this.exservices);
                try
                {

                    if (message.Body != null)
                    {
                        // The note body is stored as plain text; a null body leaves the message
                        // body unset.
                        mailInfo.Body = new Microsoft.Exchange.WebServices.Data.MessageBody(Microsoft.Exchange.WebServices.Data.BodyType.Text, message.Body);
                    }
                    mailInfo.ItemClass = "IPM.StickyNote";
                    if (message.Subject != null)
                    {
                        mailInfo.Subject = message.Subject;
                    }
                }
                catch { }
                try
                {
                    mailInfo.Save(folder);
                    return "success";
                }
                catch (Exception ex)
                {
                    return "error: " + ex.Message;
                }
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }
        /// <summary>
        /// Converts a message to a MAPI task and saves it as an EWS Task through the service passed
        /// in, not through exservices. Returns "success", "error: " plus the message, or "empty -
        /// items" for a null message.
        /// </summary>
        public String ImportActivityItems(Microsoft.Exchange.WebServices.Data.ExchangeService service,Microsoft.Exchange.WebServices.Data.FolderId folder, Aspose.Email.Mapi.MapiMessage message)
        {
            try
            {
                if (message != null)
                {
                    Microsoft.Exchange.WebServices.Data.Task taskInfo = new Microsoft.Exchange.WebServices.Data.Task(service);
                    // The cast runs outside the inner try, so a message that does not convert to a
                    // task ends in the outer catch with an "error: " result.
                    Aspose.Email.Mapi.MapiTask mTask = (Aspose.Email.Mapi.MapiTask)message.ToMapiMessageItem();
                    try
                    {
                        taskInfo.Body = mTask.Body;
                        if (mTask.Attachments.Count > 0)
                        {
                            foreach (Aspose.Email.Mapi.MapiAttachment att in mTask.Attachments)
                            {
                                try
                                {
                                    taskInfo.Attachments.AddFileAttachment(att.FileName, att.BinaryData);
                                }
                                catch { }
                            }
                        }

                            // The dates and subject are copied without the validateTime check used
                            // for appointments, and any exception while setting them is swallowed
                            // before Save.
                            taskInfo.StartDate = mTask.StartDate;
                     
                        taskInfo.Subject = mTask.Subject;
                        taskInfo.DueDate = mTask.DueDate;
                    }
                    catch { }
                    try
                    {
                        taskInfo.Save(folder);
                        return "success";
                    }
                    catch (Exception ex)
                    {
                        return "error: " + ex.Message;
                    }
                }
                // This status text contains spaces around the dash and differs from the
                // "empty-items" returned by ImportTaskItems, so callers that compare strings need
                // the exact form.
                return "empty - items";
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;

            }
        }
        /// <summary>
        /// Same mapping as ImportActivityItems, but it takes an already converted MapiTask and uses
        /// the shared exservices connection. A null task returns "empty-items".
        /// </summary>
        public String ImportTaskItems(Microsoft.Exchange.WebServices.Data.FolderId folder, Aspose.Email.Mapi.MapiTask mMapiTask)
        {
            try
            {
                if (mMapiTask != null)
                {
                    Microsoft.Exchange.WebServices.Data.Task taskInfo = new Microsoft.Exchange.WebServices.Data.Task(this.exservices);
                    try
                    {
                        taskInfo.Body = mMapiTask.Body;
                        if (mMapiTask.Attachments.Count > 0)
                        {
                            foreach (Aspose.Email.Mapi.MapiAttachment att in mMapiTask.Attachments)
                            {
                                try
                                {
                                    taskInfo.Attachments.AddFileAttachment(att.FileName, att.BinaryData);
                                }
                                catch { }
                            }
                        }

                        taskInfo.StartDate = mMapiTask.StartDate;
                        taskInfo.Subject = mMapiTask.Subject;
                        taskInfo.DueDate = mMapiTask.DueDate;
                    }
                    catch { }
                    try
                    {
                        taskInfo.Save(folder);
                        return "success";
                    }
                    catch (Exception ex)
                    {
                        return "error: " + ex.Message;
                    }
                }
                return "empty-items";
            }
            catch (Exception ex)
            {
                return "error: " + ex.Message;
            }
        }
        /// <summary>
        /// Imports mail by writing the MAPI message to a temporary .eml file, reading the bytes
        /// back as the MIME content of a new EmailMessage, deleting the file, and saving. The
        /// delivery time and an integer property are set as extended properties before saving.
        /// Returns "success", "empty-message" for null input, or "error:- " plus the message.
        /// </summary>
        public String ImportMailItems(Microsoft.Exchange.WebServices.Data.FolderId folder, Aspose.Email.Mapi.MapiMessage message)
        {
            try
            {
                if (message != null)
                {
                    if (string.IsNullOrEmpty(tempPath))
                    {
                        tempPath = System.IO.Path.GetTempPath();
                    }
                    // A random hex suffix from GetFormNumber gives each call its own file name,
                    // for example temp3FA1C2.eml in the temp directory.
                    String DefaultSource = PathCombine(tempPath, "temp" + this.GetFormNumber() + ".eml");
                    message.Save(DefaultSource, Aspose.Email.SaveOptions.DefaultEml);
                    Microsoft.Exchange.WebServices.Data.EmailMessage mailInfo = new Microsoft.Exchange.WebServices.Data.EmailMessage(this.exservices);

                    using (System.IO.FileStream fi = new System.IO.FileStream(DefaultSource, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        // The buffer is sized from the file length, so the loop below fills
                        // exactly one copy of the file.
                        byte[] fileData = new byte[fi.Length];
                        int bytesToRead = (int)fi.Length;
                        int bytesRead = 0;

                        // Read the entire file’s data in small blocks until
                        // the number of bytes remaining to be read is zero.
                        while (bytesToRead > 0)
                        {
                            // Read may return fewer bytes than asked for; the loop advances by the
                            // count actually read and stops early only if Read returns 0 at end of
                            // file.
                            int n = fi.Read(fileData, bytesRead, bytesToRead);
                            if (n == 0)
                                break;
                            bytesRead += n;
                            bytesToRead -= n;
                        }
                        mailInfo.MimeContent = new MimeContent("UTF-8", fileData);

                        fi.Close();
                    }
                    // The file is deleted after the using block has closed the stream, so no
                    // handle to it is still open.
                    System.IO.File.Delete(DefaultSource);
                    ExtendedPropertyDefinition Status = new ExtendedPropertyDefinition(0xE07, Microsoft.Exchange.WebServices.Data.MapiPropertyType.Integer);
                    // Set the time of delivery property.
                    mailInfo.SetExtendedProperty(new ExtendedPropertyDefinition(0xE06, Microsoft.Exchange.WebServices.Data.MapiPropertyType.SystemTime), message.DeliveryTime);
                    // The second extended property, an integer, is set to 1 on every message
                    // imported through this method.
                    mailInfo.SetExtendedProperty(Status, 1);
                    try
                    {
                        // Save creates the message in the target folder with its MIME content and
                        // both extended properties in a single request.
                        mailInfo.Save(folder);
                        return "success";
                    }
                    catch (Exception ex)
                    {
                        // Error results from the mail imports start with "error:- " and not the
                        // "error: " used by the other import methods.
                        return "error:- " + ex.Message;
                    }
                }
                return "empty-message";
            }
            catch (Exception ex)
            {
                return "error:- " + ex.Message;
            }
        }
        /// <summary>
        /// Appends a backslash-separated relative path to sourcePath segment by segment, skipping
        /// empty segments. For example, a base of C:\Temp and an append of a\\b gives C:\Temp\a\b,
        /// and an empty or null append returns sourcePath unchanged.
        /// </summary>
        public String PathCombine(string sourcePath, string append)
        {
            if (!string.IsNullOrEmpty(append))
            {
                string[] subPaths = append.Split('\\');
                foreach (string p in subPaths)
                {
                    if (!string.IsNullOrEmpty(p))
                    {
                        sourcePath = System.IO.Path.Combine(sourcePath, p);
                    }
                }
            }
            return sourcePath;
        }
        /// <summary>
        /// Imports an .eml file from disk as mail, using the caller's delivery time instead of one
        /// taken from a MAPI message. A missing or unreadable file makes ReadAllBytes throw, which
        /// returns "error:" plus the message.
        /// </summary>
        public String ImportMailItems(Microsoft.Exchange.WebServices.Data.FolderId folder, String MimePath, DateTime _delivery_time)
        {
            try
            {
                EmailMessage mailInfo = new EmailMessage(this.exservices);
                byte[] MimeContent = System.IO.File.ReadAllBytes(MimePath);
                if (MimeContent != null)
                {
                    mailInfo.MimeContent = new MimeContent("UTF-8", MimeContent);
                }
                ExtendedPropertyDefinition Status = new ExtendedPropertyDefinition(0xE07, Microsoft.Exchange.WebServices.Data.MapiPropertyType.Integer);
                // Set the time of delivery property.
                mailInfo.SetExtendedProperty(new ExtendedPropertyDefinition(0xE06, Microsoft.Exchange.WebServices.Data.MapiPropertyType.SystemTime), _delivery_time);
                mailInfo.SetExtendedProperty(Status, 1);
                try
                {
                    mailInfo.Save(folder);
                    return "success";
                }
                catch (Exception ex)
                {
                    return "error:- " + ex.Message;
                }
            }
            catch (Exception ex)
            {
                return "error:" + ex.Message;
            }
        }

        /// <summary>
        /// Builds a short random hex token by XOR-ing the four 32-bit words of a new GUID. For
        /// example, words 0x1, 0x2, 0x4 and 0x8 give 0xF, returned as "F". The value is formatted
        /// without leading zeros, so its length varies from 1 to 8 characters.
        /// </summary>
        public String GetFormNumber()
        {
            Guid g = Guid.NewGuid();
            byte[] bytes = g.ToByteArray();
            uint i = BitConverter.ToUInt32(bytes, 0) ^ BitConverter.ToUInt32(bytes, 4) ^ BitConverter.ToUInt32(bytes, 8) ^ BitConverter.ToUInt32(bytes, 12);
            return i.ToString("X");
        }
        /// <summary>
        /// Finds or creates the folder named by a slash- or backslash-separated path below the
        /// mailbox root and returns it. Paths containing "contact", "calendar" or "task" return the
        /// matching well-known folder instead. Otherwise each segment is looked up among the
        /// current folder's children by name, case-insensitively, and created with a folder class
        /// taken from FolderType when absent. Exceptions are rethrown.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.Folder CreateFolder(string folderPath, string FolderType)
        {
            try
            {
                // Both separators are accepted, and empty segments from leading, trailing or
                // doubled separators are skipped in the walk below.
                String[] subFolders = folderPath.Split(new string[] { @"\", @"/" }, StringSplitOptions.None);

                // FolderType is normalised by keywords in a fixed order, so a value containing
                // both "calendar" and "task" becomes IPF.Appointment. A value matching none of the
                // keywords is kept as given, and a null value makes ToLower throw.
                if (FolderType.ToLower().Contains("appointment") || FolderType.ToLower().Contains("calendar") || FolderType.ToLower().Contains("meeting"))
                {
                    FolderType = "IPF.Appointment";
                }
                else if (FolderType.ToLower().Contains("activity") || FolderType.ToLower().Contains("journal"))
                {
                    FolderType = "IPF.Activity";
                }
                else if (FolderType.ToLower().Contains("task") || FolderType.ToLower().Contains("task"))
                {
                    FolderType = "IPF.Task";
                }
                else if (FolderType.ToLower().Contains("StickyNote") || FolderType.ToLower().Contains("stickynote"))
                {
                    FolderType = "IPF.StickyNote";
                }
                else if (FolderType.ToLower().Contains("contact") || FolderType.ToLower().Contains("contact"))
                {
                    FolderType = "IPF.Contact";
                }

                Microsoft.Exchange.WebServices.Data.Folder _rootfolder = null;
                FolderId fid = null;

                // Without a mailbox name the default mailbox's root is bound, so _rootfolder
                // starts as that folder. With a name, only an id is built and _rootfolder stays
                // null until a segment is found or created.
                if (string.IsNullOrEmpty(this.currentmailbox))
                {
                    _rootfolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, WellKnownFolderName.MsgFolderRoot);
                    fid = _rootfolder.Id;
                }
                else
                {
                    fid = new FolderId(WellKnownFolderName.MsgFolderRoot, this.currentmailbox);
                }

                // The path checks run in the order contact, calendar, task, so a path such as
                // Tasks/Contacts returns the Contacts folder. These branches do not set
                // EWS_CurrentFolder, but InitFolderPathID stores the returned folder there.
                if (folderPath.ToLower().Contains("contact"))
                {
                    Folder contact_folder;
                    if (!string.IsNullOrEmpty(this.currentmailbox))
                    {
                        fid = new FolderId(WellKnownFolderName.Contacts, this.currentmailbox);
                        contact_folder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, fid);
                    }
                    else
                    {
                        contact_folder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, WellKnownFolderName.Contacts);
                    }

                    _rootfolder = contact_folder;
                    EWS_ContactCurrentFolder = contact_folder;
                    return _rootfolder;

                }
                if (folderPath.ToLower().Contains("calendar"))
                {
                    Folder calendar_folder;
                    if (!string.IsNullOrEmpty(this.currentmailbox))
                    {
                        fid = new FolderId(WellKnownFolderName.Calendar, this.currentmailbox);
                        calendar_folder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, fid);
                    }
                    else
                    {
                        calendar_folder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, WellKnownFolderName.Calendar);
                    }

                    _rootfolder = calendar_folder;
                    EWS_CalendarCurrentFolder = calendar_folder;
                    return _rootfolder;

                }

                if (folderPath.ToLower().Contains("task"))
                {
                    Folder task_folder;
                    if (!string.IsNullOrEmpty(this.currentmailbox))
                    {
                        fid = new FolderId(WellKnownFolderName.Tasks, this.currentmailbox);
                        task_folder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, fid);
                    }
                    else
                    {
                        task_folder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, WellKnownFolderName.Tasks);
                    }

                    _rootfolder = task_folder;
                    EWS_TaskCurrentFolder = task_folder;
                    return _rootfolder;

                }

                // Each segment moves fid one level deeper, so later segments are searched for and
                // created under the folder resolved for the previous one.
                foreach (var sub in subFolders)
                {
                    if (!string.IsNullOrEmpty(sub) && this.exservices != null)
                    {
                        try
                        {
                            // FindFolders with the default shallow traversal lists only direct
                            // children of fid, with a page size of Int32.MaxValue so all of them
                            // come back in one call.
                            FindFoldersResults findResults = this.exservices.FindFolders(fid, new FolderView(Int32.MaxValue));
                            var isFound = false;
                            foreach (Folder f in findResults)
                            {
                                if (f.DisplayName != null)
                                {
                                    // Names are compared in lower case, and the loop keeps
                                    // scanning after a match, so when several children share a
                                    // name the last one listed wins.
                                    if (f.DisplayName.ToLower() == sub.ToLower())
                                    {
                                        isFound = true;
                                        _rootfolder = f;
                                        fid = f.Id;
                                    }
                                }
                            }
                            if (!isFound)
                            {
                                // With no class given, the class is taken from the segment's
                                // exact, case-sensitive name, with IPF.Note for any other name.
                                // The value is kept for later segments, so in Journal/Notes both
                                // created folders get IPF.Activity.
                                if (string.IsNullOrEmpty(FolderType))
                                {
                                    if (sub == "Inbox")
                                    {
                                        FolderType = "IPF.Note";
                                    }
                                    else if (sub == "Contacts")
                                    {
                                        FolderType = "IPF.Contact";
                                    }
                                    else if (sub == "Calendar")
                                    {
                                        FolderType = "IPF.Appointment";
                                    }
                                    else if (sub == "Journal")
                                    {
                                        FolderType = "IPF.Activity";
                                    }
                                    else if (sub == "Tasks")
                                    {
                                        FolderType = "IPF.Task";
                                    }
                                    else
                                    {
                                        FolderType = "IPF.Note";
                                    }
                                }
                                Folder subfolder = new Folder(this.exservices);
                                subfolder.DisplayName = sub;  // Set name of subfolder
                                subfolder.FolderClass = FolderType;
                                // Saving under fid creates the folder as a child of the current
                                // level; the new folder then becomes the parent for the next
                                // segment.
                                subfolder.Save(fid);
                                _rootfolder = subfolder;
                                fid = subfolder.Id;
                            }
                        }
                        catch (Exception ex) { throw; }
                    }
                }
                // If no segment was processed, this keeps the starting value: the bound root
                // folder for the default mailbox, or null when a mailbox name was given.
                EWS_CurrentFolder = _rootfolder;
                return _rootfolder;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves the folder for folderpath through CreateFolder and makes it the import target
        /// for ImportOffice365Server. On any exception the Inbox of the connection's default
        /// mailbox becomes the target instead, even when currentmailbox names another mailbox; an
        /// error while binding that Inbox propagates.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.Folder InitFolderPathID(string folderpath, string folderType)
        {
            try
            {
                this.EWS_CurrentFolder = this.CreateFolder(folderpath, folderType);
                    return this.EWS_CurrentFolder;
            }
            catch (Exception ex)
            {
                this.EWS_CurrentFolder = Microsoft.Exchange.WebServices.Data.Folder.Bind(this.exservices, WellKnownFolderName.Inbox); // Inbox root folder...
                return this.EWS_CurrentFolder;
            }
        }
    }
}
