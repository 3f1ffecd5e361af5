/*
 * Takes a document out of the trash shelf and saves the shelf.
 */
using Android.Content;
using Ralmetra.Api.Auth.Model;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;

namespace Ralmetra.Utils
{
	public static class ShelfUtils
	{
		public static bool TryRestoreFromTrash(Context context, VersionInfo vi)
		{
			// Returns false and leaves the shelf untouched when the document is not in the trash.
			if (!vi.IsTrashed)
			{
				return false;
			}

			UserItemFactory.Bookshelves.Trash.delDocument(vi);
			UserItemFactory.Bookshelves.Trash.save();

			return true;
		}
	}
}
