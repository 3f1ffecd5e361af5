using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;
using Ralmetra.Shelf.Publication;
using Optional;
using static Ralmetra.Events.Options.PublicationOptionEvents;

namespace Ralmetra.Options.Publication.MainOptionsViews;

/// <summary>
/// The order of a title's option sub-menus. From the main list: main, share, rate, then review;
/// from rating: rate, review, then share. Review is offered only to a user signed in with a
/// Ralmetra account and online. Moving on from the last sub-menu closes the options.
/// </summary>
public class SubMenuFlowController : ISubMenuFlowController
{
    private readonly IContainer _container;
    private List<PublicationSubMenuKind> _kinds = new List<PublicationSubMenuKind>();

    public SubMenuFlowController(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
    }

    public IEnumerable<IPublicationSubMenuViewModel> CreateSubMenus(PublicationSubMenuKind initialKind, IPublicationModel model, string fromView)
    {
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        _kinds = Flow(initialKind, CanReview()).ToList();
        return _kinds.Select(kind => Create(kind, model)).ToList();
    }

    public int IndexForSubMenu(PublicationSubMenuKind kind)
    {
        var index = _kinds.IndexOf(kind);
        if (index < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(kind), kind, "no such sub-menu in this flow");
        }

        return index;
    }

    public Option<PublicationSubMenuKind> HasNextSubMenu(PublicationSubMenuKind source)
    {
        var next = IndexForSubMenu(source) + 1;
        return next < _kinds.Count ? _kinds[next].Some() : Option.None<PublicationSubMenuKind>();
    }

    public void NextSubMenu(PublicationSubMenuKind source)
    {
        HasNextSubMenu(source).Match(
            next => EventsHub.Publish(next),
            PublicationOptionsCloseRequest.Publish);
    }

    private static IEnumerable<PublicationSubMenuKind> Flow(PublicationSubMenuKind initialKind, bool canReview)
    {
        switch (initialKind)
        {
            case PublicationSubMenuKind.Main:
                yield return PublicationSubMenuKind.Main;
                yield return PublicationSubMenuKind.Share;
                yield return PublicationSubMenuKind.Rate;
                if (canReview)
                {
                    yield return PublicationSubMenuKind.Review;
                }

                break;
            case PublicationSubMenuKind.Rate:
                yield return PublicationSubMenuKind.Rate;
                if (canReview)
                {
                    yield return PublicationSubMenuKind.Review;
                }

                yield return PublicationSubMenuKind.Share;
                break;
        }
    }

    private bool CanReview() =>
        _container.Resolve<ISettingsReader>().GetSettings((IAppConfig config) => config.IsSignedInWithRalmetra)
        && _container.Resolve<Mobile.Sync.IConnectivity>().IsConnected;

    private IPublicationSubMenuViewModel Create(PublicationSubMenuKind kind, IPublicationModel model)
    {
        switch (kind)
        {
            case PublicationSubMenuKind.Main:
                return _container.Resolve<IOptionListViewModel, IPublicationModel>(model);
            case PublicationSubMenuKind.Rate:
                return _container.Resolve<IRatingViewModel, IPublicationModel, ISubMenuFlow>(model, this);
            case PublicationSubMenuKind.Review:
                return _container.Resolve<IReviewViewModel, IPublicationModel, ISubMenuFlow>(model, this);
            default:
                return _container.Resolve<ISharingViewModel, IPublicationModel, ISubMenuFlow>(model, this);
        }
    }
}
