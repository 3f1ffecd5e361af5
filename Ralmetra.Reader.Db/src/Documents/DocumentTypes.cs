/*
 * Numbers document kinds APP 1, EPUB 2 and PAPER 3, the same values ItemType gives Application,
 * Book and Paper.
 */
namespace Ralmetra.Reader.Db.Documents
{
    internal enum DocumentTypes
    {
        APP = 1,
        EPUB = 2,
        PAPER = 3
    }
}
