/*
 * A built-in shelf made with the parameterless base constructor, so no row is loaded; its behavior
 * is all inherited.
 */
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.SearchExtension;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Reader.Db.Sql.UserItems.DefaultShelves
{
    internal class Clipboard : AbstractDefaultShelf
    {
        internal Clipboard()
            : base()
        {
        }
    }
}
