/*
 * Opens a publication or starts its download and emits a bool result; openNotDownloadedContent
 * defaults to false.
 */
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Handlers;

public interface IPublicationOpenHandler
{
    IObservable<bool> OpenOrDownload(IPublicationModel model, IUnlimitedInfo unlimitedInfo, bool openNotDownloadedContent = false);
}
