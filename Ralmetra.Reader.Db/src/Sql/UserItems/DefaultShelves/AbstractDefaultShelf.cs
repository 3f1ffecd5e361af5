/*
 * Base for the built-in shelves: IsRemoved always reads false and throws if set. The id
 * constructor copies id, name, order, custom flag and sync times from the shelf row that
 * SqlBookShelfMapping.getDefaultBookShelf loads for that id.
 */
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Db.Sql.UserItems.DefaultShelves
{
    internal abstract class AbstractDefaultShelf : SqlBookShelfInfo
    {
        public override bool IsRemoved
        {
            get { return false; }
            set { throw new System.Exception("attempt to set removed to " + value + " for default shelve"); }
        }

        protected AbstractDefaultShelf()
            : base()
        {
        }

        /// <summary>
        /// Default shelf constructor
        /// </summary>
        /// <param name="id">shelf id</param>
        protected AbstractDefaultShelf(long id)
            : base()
        {
            // The parameterless constructor skips this load and leaves every field at its default.
            SqlBookShelfInfo br = SqlBookShelfMapping.getDefaultBookShelf(id);
            base.Id = br.Id;
            base.IsCustom = br.IsCustom;
            base.name = br.Name;
            base.Order = br.Order;
            base.EditTime = br.EditTime;
            base.LastSyncMillis = br.LastSyncMillis;
        }
    }
}
