/*
 * Adds keyboard-aware paging to a collection view. On connect, the handler tracks the latest
 * keyboard height from a global event stream. It also subscribes to the SearchCollectionView's
 * page-down and page-up requests. Each request scrolls the RecyclerView by one page of
 * variable-height items, with the page being the layout height minus the keyboard. All
 * subscriptions share one CompositeDisposable, which is cleared on disconnect.
 */
using System;
using Android.Content;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using static Ralmetra.Events.UiEvents;
using Ralmetra.Mobile.UI;
using Ralmetra.Search.Controls;
using Ralmetra.Search.Items;
using Microsoft.Maui.Controls.Handlers.Items;
using Microsoft.Maui.Handlers;
using Optional;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AndroidRecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;
using Keyboard = Microsoft.Maui.Keyboard;
using LinearLayoutManager = AndroidX.RecyclerView.Widget.LinearLayoutManager;

namespace Ralmetra.Droid.MauiHandlers;

public class SearchCollectionViewHandler : CollectionViewHandler
{
	/// <summary>
	/// Clear disposes the current subscriptions but keeps the container usable, so a later
	/// reconnect can add new ones.
	/// </summary>
	private readonly CompositeDisposable _subscriptions = new();

	/// <summary>
	/// None until the first keyboard event arrives, and treated as 0 then.
	/// </summary>
	private Option<int> _lastKeyboardHeight = Option.None<int>();

	protected override void ConnectHandler(AndroidRecyclerView platformView)
	{
		base.ConnectHandler(platformView);
		EventsHub.EventsStream<KeyboardHeightChanged>()
			.Select(x => x.NewHeight)
			.RunInUIObserveOnUI()
			.Subscribe(KeyboardHeightChanged)
			.DisposeWith(_subscriptions);

		// Page events are only wired when a virtual control exists. That control must be a
		// SearchCollectionView, or the cast throws.
		VirtualControl().Map(x => (SearchCollectionView)x).MatchSome(virtualControl =>
		{
			Observable.FromEventPattern(h => virtualControl.PageDownRequested += h, h => virtualControl.PageDownRequested -= h)
				.ObserveOnUI().Subscribe(_ => HandlePageDownRequested())
				.DisposeWith(_subscriptions);

			Observable.FromEventPattern(h => virtualControl.PageUpRequested += h, h => virtualControl.PageUpRequested -= h)
				.ObserveOnUI().Subscribe(_ => HandlePageUpRequested())
				.DisposeWith(_subscriptions);
		});
	}

	protected override void DisconnectHandler(AndroidRecyclerView platformView)
	{
		base.DisconnectHandler(platformView);
		_subscriptions.Clear();
	}

	private void HandlePageDownRequested()
	{
		// Pairs the native RecyclerView with the item source. ItemsSource must be an
		// ObservableRangeCollection<ISearchItem>, or the cast throws.
		NativeControl().Merge(VirtualControl().Map(x => (ObservableRangeCollection<ISearchItem>)x.ItemsSource)).MatchSome(controls =>
		{
			var (rv, source) = controls;

			if (rv.GetLayoutManager() is not LinearLayoutManager layoutManager) return;
			// An empty list has nothing to scroll.
			if (layoutManager.ItemCount == 0) return;

			// The visible page excludes the keyboard. For example, a 1800 px layout with a 600 px
			// keyboard pages by 1200 px.
			layoutManager.ScrollPageDownForVariableItemHeight(source, CalculateItemLayoutHeight(),
				layoutManager.Height - _lastKeyboardHeight.ValueOr(0));
		});
	}

	private void HandlePageUpRequested()
	{
		NativeControl().Merge(VirtualControl().Map(x => (ObservableRangeCollection<ISearchItem>)x.ItemsSource)).MatchSome(controls =>
		{
			var (rv, source) = controls;

			if (rv.GetLayoutManager() is not LinearLayoutManager layoutManager) return;
			if (layoutManager.ItemCount == 0) return;

			layoutManager.ScrollPageUpForVariableItemHeight(source, CalculateItemLayoutHeight(),
				layoutManager.Height - _lastKeyboardHeight.ValueOr(0));
		});
	}

	private Func<ISearchItem, int> CalculateItemLayoutHeight()
	{
		// Item heights are in dp and are converted to pixels with the current context, so they
		// match the layout manager's pixel height.
		return item => Context.DpToPixels(item.Height);
	}

	private void KeyboardHeightChanged(int keyboardHeight)
	{
		_lastKeyboardHeight = keyboardHeight.Some();
	}
}
