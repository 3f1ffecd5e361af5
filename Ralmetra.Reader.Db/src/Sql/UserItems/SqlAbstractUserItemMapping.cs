/*
 * Points the synchronizable item queries at the Text_Fragment table, keeping the default column
 * names.
 */
using System.Data.Common;

namespace Ralmetra.Reader.Db.Sql.UserItems
{
    public class SqlAbstractUserItemMapping : SqlSynchronizableItemMapping
    {
        protected override string TableName
        {
            get
            { return "Text_Fragment"; }
        }
    }
}
