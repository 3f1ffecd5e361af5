/*
 * Settable record pairing a document RemoteId with Key and Iv byte arrays.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Publications
{
    public class DocumentKeyDto
    {
        public long RemoteId { get; set; }
        public byte[] Key { get; set; }
        public byte[] Iv { get; set; }
    }
}
