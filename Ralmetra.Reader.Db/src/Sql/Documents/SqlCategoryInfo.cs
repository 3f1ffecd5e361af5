/*
 * Category record subclass whose parameterless constructor marks the instance as new, meaning not
 * yet stored.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlCategoryInfo : CategoryInfo
    {
        private bool isNew;

        internal SqlCategoryInfo()
        {
            isNew = true;
        }
    }
}
