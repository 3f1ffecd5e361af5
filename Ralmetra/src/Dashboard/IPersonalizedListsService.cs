/*
 * Personalized list source: reads valid local lists through a repository the caller passes in,
 * refreshes as a Unit stream, and reports whether data is expired and whether a refresh is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using Ralmetra.Mobile.Db.PersonalizedLists;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;

namespace Ralmetra.Dashboard;

public interface IPersonalizedListsService
{
    IEnumerable<PersonalizedPublicationListDto> GetAllValidLocal(IPersonalizedListsRepository personalizedListsRepository);
    IObservable<Unit> Refresh();
    bool IsExpired();
    bool IsRefreshing { get; }
}
