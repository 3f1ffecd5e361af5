using System;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.Shelf.Publication;
using Prism.Navigation;
using Realms;

namespace Ralmetra.Shelf
{
    /// <summary>
    /// What a tap on a shelf row and its options button do, in every shelf list: open the title (or
    /// download it) under the current subscription, or show its options.
    /// </summary>
    internal static class ShelfPublicationActions
    {
        public static IDisposable Open(IContainer container, Realm realm, IPublicationModel model)
        {
            var unlimitedInfo = container.Resolve<IRealmFactory>().GetRealmRepository<IUnlimitedInfoRepository>(realm).GetCurrent();
            return container.Resolve<IPublicationOpenHandler>().OpenOrDownload(model, unlimitedInfo)
                .Subscribe(_ => { }, error => model.LogError(nameof(Open), error));
        }

        public static IDisposable ShowOptions(IContainer container, IPublicationModel model)
        {
            return container.Resolve<IAppNavigationService>()
                .NavigateTo(Constants.Views.PublicationOptionsView, new NavigationParameters { { "PublicationId", model.Publication.LocalId }, { "FromView", Constants.Views.BookshelfView } })
                .Subscribe(result => result.MatchNone(error => model.LogError(nameof(ShowOptions), error)));
        }
    }
}
