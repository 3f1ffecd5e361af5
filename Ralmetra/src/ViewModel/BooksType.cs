/*
 * Three byte-backed book list kinds, numbered one to three.
 */
namespace Ralmetra.ViewModel
{
    public enum BooksType : byte
    {
        Bestsellers = 1,
        News = 2,
        Audiobooks = 3,
    }
}
