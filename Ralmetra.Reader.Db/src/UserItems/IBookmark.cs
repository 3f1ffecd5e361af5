/*
 * Bookmark combining the linked-item, user-item and sync contracts, with a settable text length.
 */
namespace Ralmetra.Reader.Db.UserItems {
	public interface IBookmark : IDocumentLinkedItem, IUserItem, ISynchronizableItem {
		long TextLength { set; get; }
	}
}
