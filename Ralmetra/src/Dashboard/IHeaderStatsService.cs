/*
 * Supplies the header title and value as a tuple stream, and whether tapping the value opens the
 * catalogue.
 */
using System;
using Prism.Navigation;

namespace Ralmetra.Dashboard;

public interface IHeaderStatsService
{
    IObservable<(string title, string value)> LoadInfo();
    bool ShouldOpenCatalogOnValueTapped();
}
