/*
 * Registers the common module's services with the IoC container: the bookshelf service,
 * bookshelves view model and cover download service through RegisterAsSingleton, and the device
 * restore service through RegisterType.
 */
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Download;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Common.ViewModels;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common
{
    public static class CommonModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            container.RegisterAsSingleton<IBookShelfService, BookShelfService>();
            container.RegisterAsSingleton<IBookshelvesViewModel, BookshelvesViewModel>();
            container.RegisterAsSingleton<ICoverFileDownloadService, CoverFileDownloadService>();
            container.RegisterType<IDeviceRestoreService, DeviceRestoreService>();
        }
    }
}
