/*
 * Plain holder for one message's number, sender, date, recipients, copy list and subject.
 */
namespace meltaVia
{
    public class clsMessageHeader
    {
        public int no { get; set; }
        public string szFrom { get; set; }
        public string szDate { get; set; }
        public string szTO { get; set; }
        public string szCC { get; set; }
        public string szSubject { get; set; }
    }
}
