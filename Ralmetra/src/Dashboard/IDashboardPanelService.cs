/*
 * Provides dashboard panel models for an IUnlimitedInfo as an observable of panel sequences, not
 * as a single list.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Mobile.Db.Unlimited.Models;

namespace Ralmetra.Dashboard;

public interface IDashboardPanelService
{
    IObservable<IEnumerable<IDashboardPanelModel>> ProvidePanels(IUnlimitedInfo unlimitedInfo);
}
