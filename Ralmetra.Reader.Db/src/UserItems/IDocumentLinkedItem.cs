/*
 * Describes a user item tied to a document version: document and version ids, title and author, a
 * text span from TextStart and TextLength, and a description. It also carries an EPUB position and
 * flags for manual content and Facebook sync.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.UserItems
{
    public interface IDocumentLinkedItem : IUserItem, ISynchronizableItem
    {
        string Description { set; get; }
        string DocAuthor { get; }
        long DocId { get; }
        string DocTitle { get; }
        DocumentInfo Document { get; }
        VersionInfo DocumentVersion { get; set; }
        long DocVersion { get; }
        long DocVersionId { get; }
        bool SyncWithFacebook { get; set; }
        long TextLength { get; set; }
        long TextStart { set; get; }

        bool IsInManual { get; }

        VersionInfo.EpubPosition Position { get; }
    }
}
