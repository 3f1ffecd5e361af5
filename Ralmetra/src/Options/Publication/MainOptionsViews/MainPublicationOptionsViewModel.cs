using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.Shelf.Publication;
using Ralmetra.ViewModels;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Options.Publication.MainOptionsViews;

/// <summary>
/// A title's option sub-menus (built by the sub-menu flow from the requested one) and which of
/// them is shown; a sub-menu kind published on the EventsHub moves to that sub-menu.
/// </summary>
public class MainPublicationOptionsViewModel : ViewModelBase, IMainPublicationOptionsViewModel
{
    private readonly Realm _realm;
    private readonly ISubMenuFlowController _subMenuFlowController;
    private readonly IDisposable _subMenuRequests;
    private int _currentSubMenuIndex;

    public MainPublicationOptionsViewModel(IContainer container, Guid publicationId, PublicationSubMenuKind subMenuKind, string fromView)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }

        var realmFactory = container.Resolve<IRealmFactory>();
        _realm = realmFactory.GetInstance();
        var publication = realmFactory.GetRealmRepository<IPublicationRepository>(_realm).GetPublicationById(publicationId).ValueOrFailure();
        Model = container.Resolve<IPublicationModelFactory>().BuildFromPublication(publication).ValueOrFailure();
        SubMenuKind = subMenuKind;
        _subMenuFlowController = container.Resolve<ISubMenuFlowController>();
        SubMenus = _subMenuFlowController.CreateSubMenus(subMenuKind, Model, fromView).ToList();
        _currentSubMenuIndex = _subMenuFlowController.IndexForSubMenu(subMenuKind);
        _subMenuRequests = EventsHub.EventsStream<PublicationSubMenuKind>()
            .Subscribe(kind => CurrentSubMenuIndex = _subMenuFlowController.IndexForSubMenu(kind));
    }

    public IPublicationModel Model { get; }

    public IEnumerable<IPublicationSubMenuViewModel> SubMenus { get; }

    public PublicationSubMenuKind SubMenuKind { get; }

    public int CurrentSubMenuIndex
    {
        get => _currentSubMenuIndex;
        private set
        {
            var previous = SubMenus.ElementAt(_currentSubMenuIndex);
            if (SetProperty(ref _currentSubMenuIndex, value))
            {
                previous.OnDisappear();
                SubMenus.ElementAt(value).OnAppear();
            }
        }
    }

    public override void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters) =>
        SubMenus.ElementAt(CurrentSubMenuIndex).OnAppear();

    public void Clear()
    {
        _subMenuRequests.Dispose();
        foreach (var subMenu in SubMenus)
        {
            subMenu.Dispose();
        }

        _realm.Dispose();
    }

    public override void Destroy() => Clear();
}
