/*
 * Two plain holders, one for a parsed message and one for its parts. Attachments and entities
 * start as empty arrays, so callers can loop over them without null checks, while the body strings
 * start as null.
 */
namespace mrgLogSrv
{
    /// <summary>A message of an MBOX/EML file, as EMLMailPreView shows it.</summary>
    public class Mime
    {
        public MimeEntity[] Attachments { get; set; } = new MimeEntity[0];
        public MimeEntity[] MimeEntities { get; set; } = new MimeEntity[0];
        public string BodyHtml { get; set; }
        public string BodyText { get; set; }
    }

    public class MimeEntity
    {
        public string ContentDisposition_FileName { get; set; }
        public string ContentType_Name { get; set; }
        public byte[] Data { get; set; }
        public byte[] DataEncoded { get; set; }
    }
}
