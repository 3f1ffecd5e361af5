/*
 * Dashboard view model contract, grouped by its inline comments into panels, last-read items,
 * personalized lists and a header. The collections are observable, so bound views see changes, and
 * HasLastReadItems is a separate bool. The header pairs title and value strings with tap and
 * options commands. ScrollLastReadToBeginningStream emits Unit signals. OnNavigatedTo,
 * OnBecomeActive and OnBecomeInactive are lifecycle calls.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Windows.Input;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Dashboard;

public interface IDashboardViewModel : INotifyPropertyChanged
{
    ExtendedObservableCollection<IDashboardPanelModel> Panels { get; }

    ICommand LocalPublicationSelectedCommand { get; }
    ICommand RemotePublicationSelectedCommand { get; }

    //lastRead
    ObservableCollection<IPublicationModel> LastReadItems { get; }
    bool HasLastReadItems { get; }

    //personalized
    ExtendedObservableCollection<PersonalizedPublicationListDto> PersonalizedListItems { get; }

    //header
    ICommand AvatarTappedCommand { get; }
    ICommand ShowPublicationOptionsCommand { get; }
    string HeaderTitle { get; }
    string HeaderValue { get; }
    void OnNavigatedTo();
    ICommand HeaderValueTappedCommand { get; }

    IObservable<Unit> ScrollLastReadToBeginningStream { get; }
    bool CanShowPersonalizedList { get; }

    void OnBecomeActive();
    void OnBecomeInactive();
}
