using System.Globalization;

namespace Ralmetra.Kindle.Common.Tools
{
    public class FileHelper : IFileHelper
    {
        /// <summary>A book's files stand in a directory named by its id.</summary>
        public string GetBookDirectoryName(long bookId)
        {
            return bookId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
