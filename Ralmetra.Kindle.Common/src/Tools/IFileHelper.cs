/*
 * Declares a helper that maps a numeric book id to a directory name.
 */
namespace Ralmetra.Kindle.Common.Tools
{
    public interface IFileHelper
    {
        string GetBookDirectoryName(long bookId);
    }
}
