/*
 * The built-in trash, loaded from default shelf row 4. Membership is each version's IsTrashed
 * flag, which is saved at once when changed.
 */
using System.Collections.Generic;

using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.SearchExtension;

namespace Ralmetra.Reader.Db.Sql.UserItems.DefaultShelves
{
    internal class TrashShelf : AbstractDefaultShelf
    {
        private CachedShelves cache = new CachedShelves();

        internal TrashShelf()
            : base(4)
        {
        }

        /// <summary>
        /// Returns false and saves nothing when the version is null or already trashed; otherwise
        /// it sets the flag and saves.
        /// </summary>
        public override bool addDocument(VersionInfo ver)
        {
            if (ver == null || ver.IsTrashed)
            {
                return false;
            }
            ver.IsTrashed = true;
            ver.save();
            return true;
        }

        /// <summary>
        /// This mirrors addDocument: it returns false when the version is null or not trashed,
        /// otherwise it clears the flag and saves.
        /// </summary>
        public override bool delDocument(VersionInfo ver)
        {
            if (ver == null || !ver.IsTrashed)
            {
                return false;
            }
            ver.IsTrashed = false;
            ver.save();
            return true;
        }

        /// <summary>
        /// Adding all document versions to trash
        /// </summary>
        /// <param name="doc">document</param>
        public void addAllDocumentVersions(DocumentInfo doc)
        {
            if (doc == null)
            {
                return;
            }//if

            // Limit -1 and a null pattern are passed so that every version of the document is
            // listed. Each one then goes through addDocument, so versions already trashed are
            // skipped.
            List<VersionInfo> versions = ItemSearch.FindAll(new SearchArgument
            {
                Limit = -1,
                DocumentId = doc.Id,
                Order = ItemSortOrder.VERSION_NUMBER_DESC,
                Pattern = null
            });

            foreach (VersionInfo ver in versions)
            {
                addDocument(ver);
            }//foreach
        }//addAllDocumentVersions
    }
}
