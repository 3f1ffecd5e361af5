using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Interface allowing to check whether ebook can be opened with standard apps 
/// installed on a device
/// </summary>
public interface IEbookIoService
{
    /// <summary>
    /// Can be opened.
    /// </summary>
    /// <returns><c>true</c>, if be opened was canned, <c>false</c> otherwise.</returns>
    /// <param name="ebook">Ebook.</param>
    /// <param name="path">Path.</param>
    bool CanBeOpened(IEbook ebook, string path);
}
