/*
 * Decides whether a finished download can be opened. The publication is looked up by the item's
 * local id inside a realm scope. A missing publication counts as not openable and a non-ebook as
 * openable. An ebook is checked by the resolved IEbookIoService against the downloaded file. A
 * false result is reported before it is returned.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class DownloadItemExtensions
{
    private const string Tag = nameof(DownloadItemExtensions);

    public static bool CanOpenEbook(this DownloadItem item)
    {
        if (item is null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();

        var result = realmFactory.WithRealm(realm =>
        {
            var publicationOrNone = realmFactory
                .GetRealmRepository<Db.Publications.IPublicationRepository>(realm)
                .GetPublicationById(item.LocalId);

            return publicationOrNone.Match(publication =>
                {
                    if (!publication.IsEbook)
                    {
                        return true;
                    }

                    // The cast relies on IsEbook being true only for publications that implement
                    // IEbook.
                    var ebook = (Db.Publications.Models.IEbook)publication;
                    var ioService = IoCContainer.Instance.Resolve<IEbookIoService>();
                    return ioService.CanBeOpened(ebook, item.DestinationFileName);
                },
                () => false);
        });

        if (!result)
        {
            Tag.LogReport(new Exception("Invalid epub downloaded, cant open"), $"Invalid epub downloaded, cant open");
        }

        return result;
    }
}
