/*
 * Declares one bookshelf: its size, id, whether it is custom, a settable removed flag and name,
 * membership tests by version object or by id, adding and deleting documents, and a separate Save
 * call.
 */
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common.Bookshelves
{
    public interface IBookShelfWrapper
    {
        int Count
        {
            get;
        }
        long Id
        {
            get;
        }
        bool IsCustom
        {
            get;
        }
        bool IsRemoved
        {
            get;
            set;
        }
        string Name
        {
            get;
            set;
        }

        bool AddDocument(IVersionInfo versionInfo);

        bool Contains(IVersionInfo versionInfo);

        bool Contains(long versionId);

        bool DeleteDocument(IVersionInfo versionInfo);

        void Save();
    }
}
