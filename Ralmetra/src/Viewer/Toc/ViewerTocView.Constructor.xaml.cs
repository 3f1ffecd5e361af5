/*
 * Constructor part of the table-of-contents view. It builds the XAML tree, then sets up bindings,
 * then subscribes to the events hub's swipe-view close-all requests. The subscription is kept in a
 * field.
 */
using System;
using System.Reactive;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.Xaml;
using static Ralmetra.Events.UiEvents;
using ObservableFactory = Ralmetra.Core.Utils.Client.ObservableFactory;

namespace Ralmetra.Viewer.Toc;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewerTocView : ContentView, IDisposable
{
    public ViewerTocView()
    {
        InitializeComponent();
        InitializeBindings();
        _swipeViewCloseAllSubscription = EventsHub.EventsStream<SwipeViewCloseAllRequest>().Subscribe(CloseSwipeListRequested);
    }
}
