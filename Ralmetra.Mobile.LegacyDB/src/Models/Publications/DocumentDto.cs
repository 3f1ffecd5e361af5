/*
 * Settable record of a document's remote id, name, author and imported flag.
 */
namespace Ralmetra.Mobile.LegacyDB.Models.Publications
{
    public class DocumentDto
    {
        public long RemoteId { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public bool IsImported { get; set; }
    }
}
