/*
 * Declares asynchronous epub import that yields a Guid wrapped in an Option, which can be empty.
 */
using System;
using System.Threading.Tasks;
using Ralmetra.Mobile.Db.Publications;
using Optional;

namespace Ralmetra.Viewer
{
    public interface IImportEpubService
    {
        Task<Option<Guid>> Import(ImportEpubInfo epubInfo);
    }
}
