/*
 * List control contract built on IViewController: an item source plus pull-to-refresh settings,
 * refresh state and a refresh command. RefreshAllowed has only a getter, unlike the settable
 * refresh flags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

public interface IFastListView : IViewController
{
    IEnumerable ItemsSource
    {
        get;
        set;
    }

    bool IsPullToRefreshEnabled
    {
        get;
        set;
    }

    bool IsRefreshing
    {
        get;
        set;
    }

    ICommand RefreshCommand
    {
        get;
        set;
    }
    bool RefreshAllowed { get; }
}
