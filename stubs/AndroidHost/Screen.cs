// Part of the Android host stand-in: the terminal front end. It reads the page in front (a popup
// first, then the page of the front activity's fragment added last, else the app's MAUI window:
// the modal page, the navigation stack's top, a tabbed page's tab) and lists its title, texts,
// buttons, fields and tappable items with numbers; a command taps or types into one of them through
// the control's own events and commands, or swipes a list's row through the list's touch helper. A
// web view shows the text of the document its platform view was last given; its taps reach that
// platform view as touches. An element whose handler the
// app registers (a list, a button, a tinted image...) is read from the platform view its handler
// makes: its texts, buttons, fields, images and rows; the MAUI elements inside it (a tappable view's
// content) stand in it as views that MAUI's own handlers would make, read from the elements. A native fragment shown last
// in the front activity (a panel of Android views over the page) is read from its views: texts,
// buttons and clickable views, switches, lists. Views laid over the screen (an onboarding hint on the
// window, a snack bar) follow the page. A view the app marks input-transparent gets no number. The
// system's chooser or the browser, while open over the app, is shown in the page's place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace AndroidHost
{
	public sealed class Screen
	{
		private readonly Func<Application> _application;
		private readonly Func<Page> _activityPage;
		private readonly Func<Android.Content.Context> _context;
		private readonly Func<AndroidX.Fragment.App.Fragment> _nativeFragment;
		private readonly Func<Android.Content.Intent> _overApp;
		private readonly List<Android.Views.ViewGroup> _windowRoots = new List<Android.Views.ViewGroup>();
		private readonly List<Item> _items = new List<Item>();
		private readonly ConditionalWeakTable<object, View> _itemViews = new ConditionalWeakTable<object, View>();
		private readonly ConditionalWeakTable<Android.Views.View, View> _handledElements = new ConditionalWeakTable<Android.Views.View, View>();

		public Screen(Func<Application> application, Func<Page> activityPage = null, Func<Android.Content.Context> context = null,
			Func<AndroidX.Fragment.App.Fragment> nativeFragment = null, Func<Android.Content.Intent> overApp = null)
		{
			_application = application;
			_activityPage = activityPage ?? (() => null);
			_context = context ?? (() => null);
			_nativeFragment = nativeFragment ?? (() => null);
			_overApp = overApp ?? (() => null);
		}

		/// <summary>One line of the screen; those with Tap or Type have a number.</summary>
		public sealed class Item
		{
			public string Text { get; init; }
			public Element Control { get; set; }
			public Action Tap { get; init; }
			public Action<string> Type { get; init; }
			public Action Swipe { get; init; }
			public int Number { get; set; }
		}

		public IReadOnlyList<Item> Items => _items;

		/// <summary>
		/// The page in front: the top popup, else the front activity's page (a reader's page in its
		/// fragment), else the window's modal or navigation top (a tabbed page's current tab inside).
		/// </summary>
		public Page CurrentPage
		{
			get
			{
				var popup = MopupService.Instance.PopupStack.LastOrDefault();
				if (popup != null)
					return popup;
				var activityPage = _activityPage();
				if (activityPage != null)
					return Front(activityPage);
				var app = _application();
				var page = app?.Windows.FirstOrDefault()?.Page ?? app?.MainPage;
				return Front(page);
			}
		}

		private static Page Front(Page page)
		{
			var modal = page?.Navigation.ModalStack.LastOrDefault();
			// The window's modal stack is the same from each of its pages, the shown modal's too.
			if (modal != null && modal != page)
				return Front(modal);
			return page switch
			{
				NavigationPage navigation when navigation.CurrentPage != null && navigation.CurrentPage != page => Front(navigation.CurrentPage),
				FlyoutPage flyout when flyout.Detail != null => Front(flyout.Detail),
				_ => page
			};
		}

		/// <summary>Reads the current page again and gives its text with the numbers of its controls.</summary>
		public string Render()
		{
			_items.Clear();
			_windowRoots.Clear();
			if (_overApp() is { } overApp)
				return overApp.Action == Android.Content.Intent.ActionView ? $"== {overApp.Data.Host} [browser]\n  {overApp.Data}" : Chooser(overApp);
			// A native panel shown over the front activity's page is read in the page's place.
			var fragment = MopupService.Instance.PopupStack.Count == 0 ? _nativeFragment() : null;
			var page = fragment == null ? CurrentPage : null;
			if (page == null && fragment == null)
				return "(no page shown)";
			var text = new StringBuilder();
			text.AppendLine(fragment != null ? $"== [{fragment.GetType().Name}]" : $"== {page.Title ?? string.Empty} [{page.GetType().Name}]");
			foreach (var toolbarItem in page?.ToolbarItems ?? Enumerable.Empty<ToolbarItem>())
				Add(new Item { Text = $"[{toolbarItem.Text}]", Control = toolbarItem, Tap = () => ((IMenuItemController)toolbarItem).Activate() });
			if (page is TabbedPage tabs)
			{
				foreach (var tab in tabs.Children)
				{
					var child = tab;
					Add(new Item { Text = (tab == tabs.CurrentPage ? "(tab*) " : "(tab) ") + (tab.Title ?? tab.GetType().Name), Control = tab, Tap = () => tabs.CurrentPage = child });
				}
				if (tabs.CurrentPage != null)
					Walk(Front(tabs.CurrentPage), 1);
			}
			else if (fragment != null)
			{
				WalkNative(LaidOut(fragment.View));
			}
			else
			{
				Walk(page, 1);
			}
			AddOverlays();

			var number = 0;
			foreach (var item in _items)
			{
				if (item.Tap != null || item.Type != null || item.Swipe != null)
					item.Number = ++number;
				text.AppendLine(item.Number > 0 ? $"  {item.Number}. {item.Text}" : $"  {item.Text}");
			}
			return text.ToString().TrimEnd();
		}

		/// <summary>A view the app marks input-transparent takes no tap: a phone's touch passes through it (a web page's line keeps its script's calls).</summary>
		private void Add(Item item) => _items.Add(item.Control is Element control and not WebView && TakesNoInput(control) ? new Item { Text = item.Text, Control = control } : item);

		/// <summary>Input-transparent itself, or in a layout that is and cascades it to its children.</summary>
		private static bool TakesNoInput(Element element) =>
			element is VisualElement { InputTransparent: true } || element?.Parent is Layout { CascadeInputTransparent: true } layout && TakesNoInput(layout);

		/// <summary>The system's chooser over the app, as Android's shows it when no app takes its request: its title, the text it shares, and that no app can.</summary>
		private static string Chooser(Android.Content.Intent chooser) =>
			$"== {chooser.GetStringExtra(Android.Content.Intent.ExtraTitle)} [chooser]\n  {(chooser.GetParcelableExtra(Android.Content.Intent.ExtraIntent) as Android.Content.Intent)?.GetStringExtra(Android.Content.Intent.ExtraText)}\n  No apps can perform this action.";

		private void Walk(Element element, int depth)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			if (depth > 60)
				return;
			// A renderer made for the element in no window (one an onboarding hint points at) stands for the window it is shown in.
			if (element is VisualElement rendered && Xamarin.Forms.Platform.Android.Platform.GetRenderer(rendered)?.View is Android.Views.ViewGroup { Parent: null } root)
				_windowRoots.Add(root);
			if (element is View handled && PlatformView(handled) is { } platformView)
			{
				WalkHandled(handled, platformView);
				return;
			}
			switch (element)
			{
				case Page page when depth > 1 && page is not ContentPage:
					return;
				case Label label:
					var labelText = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
					if (!string.IsNullOrWhiteSpace(labelText))
						AddTappable(label, labelText.Trim());
					return;
				case Button button:
					// A button with no text (an icon only) shows the image bound to it.
					Add(new Item { Text = $"[{(string.IsNullOrEmpty(button.Text) ? button.ImageSource?.ToString() : button.Text)}]", Control = button, Tap = () => ((IButtonController)button).SendClicked() });
					return;
				case ImageButton imageButton:
					Add(new Item { Text = $"[{imageButton.AutomationId ?? imageButton.Source?.ToString() ?? "image button"}]", Control = imageButton, Tap = () => ((IButtonController)imageButton).SendClicked() });
					return;
				case Entry entry:
					Add(new Item
					{
						Text = $"<{entry.Placeholder}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text)}>",
						Control = entry,
						Type = text => entry.Text = text,
						Tap = () => entry.SendCompleted()
					});
					// An entry that shows an error (the app's material entry, as Android's text input layout) has it under the field.
					if (entry.GetType().GetProperty("ShowError")?.GetValue(entry) is true)
						Add(new Item { Text = $"! {entry.GetType().GetProperty("ErrorText")?.GetValue(entry)}", Control = entry });
					return;
				case SearchBar searchBar:
					Add(new Item { Text = $"<search {searchBar.Placeholder}: {searchBar.Text}>", Control = searchBar, Type = text => searchBar.Text = text, Tap = () => searchBar.OnSearchButtonPressed() });
					return;
				case Editor editor:
					Add(new Item { Text = $"<{editor.Placeholder}: {editor.Text}>", Control = editor, Type = text => editor.Text = text });
					return;
				case Switch toggle:
					Add(new Item { Text = $"(switch {(toggle.IsToggled ? "on" : "off")})", Control = toggle, Tap = () => toggle.IsToggled = !toggle.IsToggled });
					return;
				case CheckBox checkBox:
					Add(new Item { Text = $"(check {(checkBox.IsChecked ? "x" : " ")})", Control = checkBox, Tap = () => checkBox.IsChecked = !checkBox.IsChecked });
					return;
				case ItemsView itemsView:
					WalkItems(itemsView, depth);
					return;
				case ListView listView when listView.ItemsSource is IEnumerable rows && listView.ItemTemplate != null:
					// A list's rows as its item template makes them (a list whose handler draws its own rows has none).
					WalkRows(listView, rows, depth);
					return;
				case WebView webView:
					AddPage(webView);
					return;
				case RefreshView refresh when refresh.IsEnabled && !refresh.IsRefreshing:
					// A pull: the view starts refreshing, which runs its command; its content follows.
					Add(new Item { Text = "(pull to refresh)", Control = refresh, Tap = () => refresh.IsRefreshing = true });
					break;
			}

			if (element is View view && HasTap(view))
				Add(new Item { Text = $"(tap {view.AutomationId ?? view.GetType().Name})", Control = view, Tap = () => Tapped(view) });
			if (element is IVisualTreeElement tree)
			{
				foreach (var child in tree.GetVisualChildren().OfType<Element>())
					Walk(child, depth + 1);
			}
			if (element is ContentPage contentPage && contentPage.Content != null && !((IVisualTreeElement)contentPage).GetVisualChildren().Contains(contentPage.Content))
				Walk(contentPage.Content, depth + 1);
		}

		private void AddTappable(View view, string text) =>
			Add(HasTap(view)
				? new Item { Text = $"({text})", Control = view, Tap = () => Tapped(view) }
				: new Item { Text = text, Control = view });

		private static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

		/// <summary>A tap: each tap recognizer's command and its Tapped event, as the platform's gesture handler sends them.</summary>
		private static void Tapped(View view)
		{
			foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
			{
				var sendTapped = typeof(TapGestureRecognizer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(m => m.Name == "SendTapped");
				if (sendTapped != null)
					sendTapped.Invoke(tap, sendTapped.GetParameters().Select((p, i) => i == 0 ? (object)view : null).ToArray());
				else if (tap.Command?.CanExecute(tap.CommandParameter) == true)
					tap.Command.Execute(tap.CommandParameter);
			}
		}

		/// <summary>A list's items: each made from the item template over the item; a tap selects the item.</summary>
		private void WalkItems(ItemsView itemsView, int depth)
		{
			if (itemsView.ItemsSource is not IEnumerable source)
				return;
			foreach (var item in source.Cast<object>().ToList())
			{
				var before = _items.Count;
				var view = ItemView(itemsView.ItemTemplate, itemsView, item);
				if (view != null)
					Walk(view, depth + 1);
				else
					Add(new Item { Text = item?.ToString() });
				if (itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
				{
					// The item's texts make one line that selects it; its own buttons and fields stay.
					var selected = item;
					var lines = _items.Skip(before).ToList();
					_items.RemoveRange(before, lines.Count);
					var texts = string.Join(" | ", lines.Where(i => i.Tap == null && i.Type == null).Select(i => i.Text));
					_items.Add(new Item { Text = $"(item) {texts}", Control = itemsView, Tap = () => Select(selectable, selected) });
					_items.AddRange(lines.Where(i => i.Tap != null || i.Type != null));
				}
			}
		}

		/// <summary>
		/// A list view's rows: each made from the item template over the row; the texts of a row whose
		/// cell is enabled make one line that taps the row (the list's ItemTapped), as Android's list
		/// does; its own buttons and fields stay.
		/// </summary>
		private void WalkRows(ListView listView, IEnumerable rows, int depth)
		{
			var index = 0;
			foreach (var row in rows.Cast<object>().ToList())
			{
				var rowIndex = index++;
				var before = _items.Count;
				var view = ItemView(listView.ItemTemplate, listView, row);
				if (view == null)
					continue;
				Walk(view, depth + 1);
				if (view.Parent is not Cell { IsEnabled: true } cell)
					continue;
				var lines = _items.Skip(before).ToList();
				_items.RemoveRange(before, lines.Count);
				var texts = string.Join(" | ", lines.Where(i => i.Tap == null && i.Type == null).Select(i => i.Text));
				_items.Add(new Item { Text = $"(row) {texts}", Control = listView, Tap = () => listView.NotifyRowTapped(rowIndex, cell) });
				_items.AddRange(lines.Where(i => i.Tap != null || i.Type != null));
			}
		}

		private static void Select(SelectableItemsView view, object item)
		{
			if (view.SelectionMode == SelectionMode.Multiple)
				view.SelectedItems.Add(item);
			else
				view.SelectedItem = item;
		}

		private View ItemView(DataTemplate itemTemplate, Element itemsView, object item)
		{
			if (item == null || itemTemplate == null)
				return null;
			if (_itemViews.TryGetValue(item, out var cached))
				return cached;
			var template = itemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemTemplate;
			var content = template?.CreateContent();
			var view = content as View ?? (content as ViewCell)?.View;
			if (view == null)
				return null;
			// A cell stays the parent of its view, the list the cell's.
			var element = content as Element ?? view;
			element.BindingContext = item;
			element.Parent = itemsView;
			_itemViews.AddOrUpdate(item, view);
			return view;
		}

		/// <summary>
		/// The Android view of an element whose handler the app registers (the handlers of the app's
		/// IPlatformApplication), made as MAUI makes a shown element's and laid out on the whole
		/// screen; null for other elements.
		/// </summary>
		private Android.Views.View PlatformView(View element)
		{
			var services = IPlatformApplication.Current?.Services;
			var context = _context();
			if (context == null || (services?.GetService(typeof(IMauiHandlersFactory)) as IMauiHandlersFactory)?.GetHandlerType(element.GetType()) == null)
				return null;
			var view = Microsoft.Maui.Platform.AndroidElementExtensions.ToPlatform(element, new MauiContext(new ContextServices(services, context)));
			_handledElements.AddOrUpdate(view, element);
			return LaidOut(view);
		}

		/// <summary>
		/// An element drawn by its handler: what its platform view shows; MAUI hands the element's
		/// gestures to that view, so where the view takes no tap of its own, a tap runs them.
		/// </summary>
		private void WalkHandled(View element, Android.Views.View platformView)
		{
			var before = _items.Count;
			WalkNative(platformView);
			var lines = _items.Skip(before).ToList();
			if (HasTap(element) && !lines.Any(i => i.Tap != null || i.Type != null))
			{
				_items.RemoveRange(before, lines.Count);
				var text = string.Join(" ", lines.Select(i => i.Text));
				Add(new Item { Text = TapText(text, platformView), Control = element, Tap = () => Tapped(element) });
			}
			foreach (var line in lines)
				line.Control ??= element;
		}

		/// <summary>The view laid out on the whole screen, as the device lays out a shown view.</summary>
		private static Android.Views.View LaidOut(Android.Views.View view)
		{
			var screen = view.Context.Resources.DisplayMetrics;
			view.Measure(Android.Views.View.MeasureSpec.MakeMeasureSpec(screen.WidthPixels, Android.Views.MeasureSpecMode.Exactly),
				Android.Views.View.MeasureSpec.MakeMeasureSpec(screen.HeightPixels, Android.Views.MeasureSpecMode.Exactly));
			view.Layout(0, 0, screen.WidthPixels, screen.HeightPixels);
			return view;
		}

		/// <summary>
		/// The rows of a platform list (its recycler view's children): their texts; a tap clicks the row's first
		/// clickable view, a swipe swipes the row left through the list's item touch helper. A row drawn aside
		/// (swiped open) shows its other clickable views (the delete it uncovers) under it.
		/// </summary>
		private void AddPlatformRows(Android.Views.View view)
		{
			if (view is AndroidX.RecyclerView.Widget.RecyclerView list)
			{
				var touchHelper = Enumerable.Range(0, list.ItemDecorationCount).Select(list.GetItemDecorationAt)
					.OfType<AndroidX.RecyclerView.Widget.ItemTouchHelper>().FirstOrDefault();
				for (var i = 0; i < list.ChildCount; i++)
				{
					var row = list.GetChildAt(i);
					var text = Texts(row);
					var clickables = Descendants(row).Where(v => v.HasOnClickListeners).ToList();
					var holder = list.GetChildViewHolder(row);
					var swipe = touchHelper != null ? () => touchHelper.Swipe(holder, AndroidX.RecyclerView.Widget.ItemTouchHelper.Left) : (Action)null;
					Add(clickables.Count > 0
						? new Item { Text = $"({text})", Tap = () => clickables[0].PerformClick(), Swipe = swipe }
						: new Item { Text = text, Swipe = swipe });
					if (Descendants(row).Any(v => v.TranslationX != 0))
						foreach (var uncovered in clickables.Skip(1))
							Add(new Item { Text = TapText(Texts(uncovered), uncovered), Tap = () => uncovered.PerformClick() });
				}
			}
			else if (view is Android.Views.ViewGroup group)
			{
				for (var i = 0; i < group.ChildCount; i++)
					AddPlatformRows(group.GetChildAt(i));
			}
		}

		private static string Texts(Android.Views.View view) =>
			string.Join(" ", Descendants(view).OfType<Android.Widget.TextView>()
				.Where(t => t.Visibility == Android.Views.ViewStates.Visible && !string.IsNullOrWhiteSpace(t.Text)).Select(t => t.Text.Trim()));

		/// <summary>
		/// An Android view as the screen shows it: a text view's text; a switch or check box, and a
		/// button or other clickable view (its texts make its line, else its description or id names
		/// it), which a tap clicks; a recycler view's rows (as it lays them out); a group's children in turn.
		/// </summary>
		private void WalkNative(Android.Views.View view)
		{
			if (view.Visibility != Android.Views.ViewStates.Visible)
				return;
			switch (view)
			{
				case ElementView stand:
					Walk(stand.Element, 2);
					return;
				case AndroidX.RecyclerView.Widget.RecyclerView:
					AddPlatformRows(LaidOut(view));
					return;
				case AndroidX.AppCompat.Widget.SearchView search:
					Add(new Item { Text = $"<search: {search.Query}>", Type = query => search.SetQuery(query, false), Tap = () => search.SetQuery(search.Query, true) });
					return;
				case Android.Widget.Button or Android.Widget.ImageButton when view.HasOnClickListeners:
					// A disabled button takes no tap.
					var caption = Texts(view);
					Add(new Item { Text = $"[{(caption.Length > 0 ? caption : Name(view))}]", Tap = view.Enabled ? () => view.PerformClick() : null });
					return;
				case Android.Widget.ImageView { ColorFilter: Android.Graphics.PorterDuffColorFilter tint }:
					Add(new Item { Text = $"(image {Name(view)}, tinted #{tint.Color.ToArgb():X8})" });
					return;
				case Android.Widget.CompoundButton toggle:
					Add(new Item { Text = $"(switch {(toggle.Checked ? "on" : "off")}) {toggle.Text}".TrimEnd(), Tap = () => toggle.PerformClick() });
					return;
				case { HasOnClickListeners: true }:
					var text = Texts(view);
					Add(new Item { Text = TapText(text, view), Tap = () => view.PerformClick() });
					// The MAUI content it holds (a tappable view's) follows.
					foreach (var content in Descendants(view).OfType<ElementView>())
						Walk(content.Element, 2);
					return;
				case Android.Widget.TextView label when !string.IsNullOrWhiteSpace(label.Text):
					Add(new Item { Text = label.Text.Trim() });
					return;
				case Android.Views.ViewGroup group:
					for (var i = 0; i < group.ChildCount; i++)
						WalkNative(group.GetChildAt(i));
					return;
			}
		}

		/// <summary>A tappable view's line: its texts, else its name.</summary>
		private string TapText(string text, Android.Views.View view) => $"({(text.Length > 0 ? text : "tap " + Name(view))})";

		/// <summary>
		/// A view with no text: its description; a view a handler made for an element: the element's
		/// automation id (MAUI names the view by it), else its image, else its type; else the name of
		/// the view's id, else its type.
		/// </summary>
		private string Name(Android.Views.View view)
		{
			if (!string.IsNullOrEmpty(view.ContentDescription))
				return view.ContentDescription;
			if (_handledElements.TryGetValue(view, out var element))
				return element.AutomationId ?? (element as IImageSourcePart)?.Source?.ToString() ?? element.GetType().Name;
			try
			{
				return view.Context.Resources.GetResourceEntryName(view.Id);
			}
			catch (Android.Content.Res.Resources.NotFoundException)
			{
				return view.GetType().Name;
			}
		}

		/// <summary>
		/// The views laid over the screen: those on the front activity's window beside its content, a bar on its content, and
		/// those on a renderer's view that stands for a window (an onboarding hint is laid on the root of
		/// its target's window); the views that show the element itself (its children's renderers, its
		/// native control) are no overlay.
		/// </summary>
		private void AddOverlays()
		{
			var window = (_context() as Android.App.Activity)?.Window?.DecorView as Android.Views.ViewGroup;
			foreach (var root in _windowRoots.Prepend(window).Where(root => root != null).Distinct())
			{
				var control = root.GetType().GetProperty("Control")?.GetValue(root);
				for (var i = 0; i < root.ChildCount; i++)
				{
					var view = root.GetChildAt(i);
					if (view is Xamarin.Forms.Platform.Android.IVisualElementRenderer || view == control)
						continue;
					if (view is not Android.Views.ViewGroup { Id: Android.Resource.Id.Content } content)
						AddOverlay(view);
					else
						// The content frame holds the activity's own views; a bar put on it (a snack bar) lies over them.
						foreach (var bar in Descendants(content).OfType<Google.Android.Material.Snackbar.BaseTransientBottomBar.SnackbarBaseLayout>())
							AddOverlay(bar);
				}
			}
		}

		private void AddOverlay(Android.Views.View view)
		{
			var before = _items.Count;
			WalkNative(view);
			if (_items.Count > before)
				_items.Insert(before, new Item { Text = "(over the screen)" });
		}

		private static IEnumerable<Android.Views.View> Descendants(Android.Views.View view) =>
			new[] { view }.Concat(view is Android.Views.ViewGroup group
				? Enumerable.Range(0, group.ChildCount).SelectMany(i => Descendants(group.GetChildAt(i)))
				: Enumerable.Empty<Android.Views.View>());

		/// <summary>The MAUI context's services: the app's, and the front activity as its Android context.</summary>
		private sealed class ContextServices : IServiceProvider
		{
			private readonly IServiceProvider _services;
			private readonly Android.Content.Context _context;

			public ContextServices(IServiceProvider services, Android.Content.Context context)
			{
				_services = services;
				_context = context;
			}

			public object GetService(Type serviceType) =>
				serviceType == typeof(Android.Content.Context) ? _context
				: serviceType == typeof(IMauiHandlersFactory) ? new HandlersWithMauiDefaults((IMauiHandlersFactory)_services.GetService(serviceType))
				: _services?.GetService(serviceType);
		}

		/// <summary>
		/// The app's handlers; an element the app registers none for gets the handler MAUI gives its
		/// own controls, which here makes a view standing for the element.
		/// </summary>
		private sealed class HandlersWithMauiDefaults : IMauiHandlersFactory
		{
			private readonly IMauiHandlersFactory _app;

			public HandlersWithMauiDefaults(IMauiHandlersFactory app) => _app = app;

			public Type GetHandlerType(Type iview) => _app.GetHandlerType(iview) ?? typeof(ElementHandler);

			public IElementHandler GetHandler(Type type) => _app.GetHandlerType(type) != null ? _app.GetHandler(type) : new ElementHandler();

			public IElementHandler GetHandler<T>() where T : IElement => GetHandler(typeof(T));

			public Microsoft.Maui.Hosting.IMauiHandlersCollection GetCollection() => _app.GetCollection();

			public object GetService(Type serviceType) => _app.GetService(serviceType);
		}

		private sealed class ElementHandler : ViewHandler<IView, ElementView>
		{
			public ElementHandler() : base(Microsoft.Maui.Handlers.ViewHandler.ViewMapper)
			{
			}

			protected override ElementView CreatePlatformView() => new ElementView(Context, (View)VirtualView);
		}

		/// <summary>The view of a MAUI element drawn by MAUI's own handler: the screen reads the element.</summary>
		private sealed class ElementView : Android.Views.ViewGroup
		{
			public ElementView(Android.Content.Context context, View element) : base(context) => Element = element;

			public View Element { get; }
		}

		/// <summary>
		/// A web view: the text of the document its platform view shows, else its address; a tap touches the page's
		/// middle, "left", "middle" or "right" typed into it touches the page there, and
		/// "Name.method text" calls the page's JavaScript interface of that name as its script would.
		/// </summary>
		private void AddPage(WebView webView)
		{
			var platformView = Renderer(webView)?.View;
			var page = PlatformWebView(platformView);
			if (page == null)
			{
				Add(new Item { Text = $"(web page {webView.Source})", Control = webView });
				return;
			}
			if (platformView.Width <= 0)
			{
				// The device lays the page's view out on its whole screen.
				var screen = page.Context.Resources.DisplayMetrics;
				platformView.Layout(0, 0, screen.WidthPixels, screen.HeightPixels);
			}
			// The text size the app's script set on the page last, as the page shows its text in it.
			var textSize = page.Scripts.Select(script => Regex.Match(script, @"document\.body\.style\.fontSize='([^']+)'")).LastOrDefault(match => match.Success);
			var document = DocumentText(page);
			Add(new Item
			{
				Text = document.Length == 0 ? $"(web page {webView.Source})" : (textSize == null ? "(page) " : $"(page, text {textSize.Groups[1].Value}) ") + document,
				Control = webView, Tap = () => Touch(page, "middle"), Type = text => PageInput(page, text)
			});
		}

		/// <summary>
		/// The renderer of a web view: the one made for it (in its page's fragment), else one made now, with the
		/// front activity, of the type the app exports for it (ExportRenderer), as MAUI's compatibility layer makes
		/// a shown element's on a phone; none for a web view of no such type.
		/// </summary>
		private Xamarin.Forms.Platform.Android.IVisualElementRenderer Renderer(WebView webView)
		{
			var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(webView);
			if (renderer != null || _context() is not { } context || Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(webView) == null)
				return renderer;
			renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(webView, context);
			Xamarin.Forms.Platform.Android.Platform.SetRenderer(webView, renderer);
			return renderer;
		}

		private static Android.Webkit.WebView PlatformWebView(Android.Views.View view)
		{
			if (view is Android.Webkit.WebView webView)
				return webView;
			if (view is Android.Views.ViewGroup group)
				for (var i = 0; i < group.ChildCount; i++)
					if (PlatformWebView(group.GetChildAt(i)) is { } child)
						return child;
			return null;
		}

		/// <summary>The text of the document a script wrote last (document.write of a string), else of the page's data.</summary>
		private static string DocumentText(Android.Webkit.WebView page)
		{
			const string Write = "document.write(";
			var html = page.Scripts.Where(script => script.Contains(Write, StringComparison.Ordinal))
				.Select(script =>
				{
					var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(script.Substring(script.IndexOf(Write, StringComparison.Ordinal) + Write.Length)));
					return reader.Read() && reader.TokenType == JsonTokenType.String ? reader.GetString() : null;
				})
				.LastOrDefault(written => written != null) ?? page.LoadedData ?? string.Empty;
			html = Regex.Replace(html, @"<(head|script|style)\b.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			var text = Regex.Replace(System.Net.WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
			return text.Length > 1500 ? text.Substring(0, 1500) + "…" : text;
		}

		private static void PageInput(Android.Webkit.WebView page, string text)
		{
			var call = Regex.Match(text, @"^(\w+)\.(\w+) (.*)$", RegexOptions.Singleline);
			if (!call.Success)
			{
				Touch(page, text);
				return;
			}
			if (!page.JavascriptInterfaces.TryGetValue(call.Groups[1].Value, out var bridge))
			{
				Console.WriteLine($"? the page has no {call.Groups[1].Value}");
				return;
			}
			var method = bridge.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<Android.Webkit.JavascriptInterfaceAttribute>() != null
			                                                               && string.Equals(m.Name, call.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
			if (method == null)
				Console.WriteLine($"? {call.Groups[1].Value} has no {call.Groups[2].Value}");
			else
				method.Invoke(bridge, new object[] { call.Groups[3].Value });
		}

		/// <summary>A finger down and up on the page, at the middle of its height: left, middle or right of its width; or a pinch there.</summary>
		private static void Touch(Android.Webkit.WebView page, string where)
		{
			if (where is "pinch in" or "pinch out")
			{
				Pinch(page, where == "pinch out");
				return;
			}
			var part = where switch { "left" => 1 / 6f, "right" => 5 / 6f, "middle" => 1 / 2f, _ => float.NaN };
			if (float.IsNaN(part))
			{
				Console.WriteLine("? left, middle, right, pinch in, pinch out or Name.method text");
				return;
			}
			var time = Environment.TickCount64;
			page.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(time, time, Android.Views.MotionEventActions.Down, page.Width * part, page.Height / 2f, 0));
			page.DispatchTouchEvent(Android.Views.MotionEvent.Obtain(time, time + 50, Android.Views.MotionEventActions.Up, page.Width * part, page.Height / 2f, 0));
		}

		/// <summary>
		/// Two fingers on the page's middle, the second put down beside the first, drawn apart (out)
		/// or together (in) in steps, the second lifted, then the first: what Android reports of a pinch.
		/// </summary>
		private static void Pinch(Android.Webkit.WebView page, bool apart)
		{
			var halfSpans = apart ? new[] { 0.1f, 0.2f, 0.3f, 0.4f } : new[] { 0.4f, 0.3f, 0.2f, 0.1f };
			var (x, y, time) = (page.Width / 2f, page.Height / 2f, Environment.TickCount64);
			void Fingers(Android.Views.MotionEventActions action, float halfSpan, bool both = true) =>
				page.DispatchTouchEvent(both
					? Android.Views.MotionEvent.Obtain(time, time, action, (x - halfSpan * page.Width, y), (x + halfSpan * page.Width, y))
					: Android.Views.MotionEvent.Obtain(time, time, action, x - halfSpan * page.Width, y, 0));
			Fingers(Android.Views.MotionEventActions.Down, halfSpans[0], false);
			// The second finger (index 1) in the action's second byte, as Android sets it.
			Fingers(Android.Views.MotionEventActions.PointerDown | (Android.Views.MotionEventActions)(1 << 8), halfSpans[0]);
			foreach (var halfSpan in halfSpans.Skip(1))
				Fingers(Android.Views.MotionEventActions.Move, halfSpan);
			Fingers(Android.Views.MotionEventActions.PointerUp | (Android.Views.MotionEventActions)(1 << 8), halfSpans[^1]);
			Fingers(Android.Views.MotionEventActions.Up, halfSpans[^1], false);
		}
	}
}

