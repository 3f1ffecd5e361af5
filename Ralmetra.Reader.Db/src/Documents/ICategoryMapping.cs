/*
 * Exposes the category objects for books, applications and papers as read-only properties.
 */
namespace Ralmetra.Reader.Db.Documents
{
    interface ICategoryMapping 
    {
        CategoryInfo Book { get; }
        CategoryInfo Application { get; }
        CategoryInfo Paper { get; }
    }
}
