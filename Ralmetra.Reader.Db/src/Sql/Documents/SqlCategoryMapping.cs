/*
 * Supplies three fixed category records with ids 1, 2 and 3 and name and description keys. Each
 * property returns the same instance on every read, so all callers share it and see any change
 * made to it.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    class SqlCategoryMapping : ICategoryMapping
    {
        private CategoryInfo books = new SqlCategoryInfo() { Id = 2, Name = "cat_book", Description = "cat_book_desc" };
        private CategoryInfo apps = new SqlCategoryInfo() { Id = 1, Name = "cat_app", Description = "cat_app_desc" };
        private CategoryInfo papers = new SqlCategoryInfo() { Id = 3, Name = "cat_magazine", Description = "cat_magazine_desc" };

        public SqlCategoryMapping()
        {
        }

        public CategoryInfo Book
        {
            get { return books; }
        }

        public CategoryInfo Application
        {
            get { return apps; }
        }


        public CategoryInfo Paper
        {
            get { return papers; }
        }

    }
}
