/*
 * In-memory implementation of the Mopups popup navigator for tests. Pages are kept on a list used
 * as a stack, and every call completes synchronously and ignores the animate and cleaning flags.
 * Pushing sets a page's Parent to the current application's main page when an application exists,
 * and each way of removing a page sets that Parent back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mopups.Events;
using Mopups.Interfaces;
using Mopups.Pages;
using Microsoft.Maui.Controls;
using OptionExtensions = Optional.OptionExtensions;

namespace Ralmetra.Tests.Navigation;

public class TestPopupNavigation : IPopupNavigation
{
    #region Implementation of IPopupNavigation

    public IReadOnlyList<PopupPage> PopupStack => _popupStack;
    public event EventHandler<PopupNavigationEventArgs> Pushing;
    public event EventHandler<PopupNavigationEventArgs> Pushed;
    public event EventHandler<PopupNavigationEventArgs> Popping;
    public event EventHandler<PopupNavigationEventArgs> Popped;

    #endregion

    private readonly List<PopupPage> _popupStack = [];

    #region Implementation of IPopupNavigation

    public Task PushAsync(PopupPage page, bool animate = true)
    {
        _popupStack.Add(page);
        // With no Application.Current the page is still pushed but keeps its existing Parent.
        OptionExtensions.SomeNotNull(Application.Current)
            .MatchSome(app => page.Parent = app.MainPage);
        return Task.CompletedTask;
    }

    public Task PopAsync(bool animate = true, bool cleaning = false)
    {
        // Popping an empty stack does nothing, so Last() never runs on an empty list.
        if (_popupStack.IsEmpty())
        {
            return Task.CompletedTask;
        }

        var popupPage = _popupStack.Last();
        _popupStack.Remove(popupPage);
        popupPage.Parent = null;
        return Task.CompletedTask;
    }

    public Task PopAllAsync(bool animate = true)
    {
        foreach (var popupPage in _popupStack)
        {
            popupPage.Parent = null;
        }

        // The list is cleared only after the loop, because removing items while enumerating it
        // would throw.
        _popupStack.Clear();
        return Task.CompletedTask;
    }

    public Task RemovePageAsync(PopupPage page, bool animate = true, bool cleaning = false)
    {
        // Parent is cleared only when the page was on the stack, so pages that were never pushed
        // are left as they are.
        if (_popupStack.Remove(page))
        {
            page.Parent = null;
        }

        return Task.CompletedTask;
    }

    #endregion
}
