/*
 * Kinds of search result item, with explicit values pinning each number.
 */
namespace Ralmetra.Core.Api3.Common
{
    public enum ItemType
    {
        Book = 0,
        Author = 1,
        Publisher = 2,
        Cycle = 3,
        Lector = 4
    }
}
