// Part of the Android host stand-in: the terminal front end. It reads the page the app's MAUI
// window shows (a popup first, then the modal page, the navigation stack's top, a tabbed page's
// tab) and lists its title, texts, buttons, fields and tappable items with numbers; a command taps
// or types into one of them through the control's own events and commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace AndroidHost
{
	public sealed class Screen
	{
		private readonly Func<Application> _application;
		private readonly List<Item> _items = new List<Item>();
		private readonly ConditionalWeakTable<object, View> _itemViews = new ConditionalWeakTable<object, View>();

		public Screen(Func<Application> application) => _application = application;

		/// <summary>One line of the screen; those with Tap or Type have a number.</summary>
		public sealed class Item
		{
			public string Text { get; init; }
			public Element Control { get; init; }
			public Action Tap { get; init; }
			public Action<string> Type { get; init; }
			public int Number { get; set; }
		}

		public IReadOnlyList<Item> Items => _items;

		/// <summary>The page in front: the top popup, else the window's modal or navigation top (a tabbed page's current tab inside).</summary>
		public Page CurrentPage
		{
			get
			{
				var popup = MopupService.Instance.PopupStack.LastOrDefault();
				if (popup != null)
					return popup;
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
			var page = CurrentPage;
			if (page == null)
				return "(no page shown)";
			var text = new StringBuilder();
			text.AppendLine($"== {page.Title ?? string.Empty} [{page.GetType().Name}]");
			foreach (var toolbarItem in page.ToolbarItems)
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
			else
			{
				Walk(page, 1);
			}

			var number = 0;
			foreach (var item in _items)
			{
				if (item.Tap != null || item.Type != null)
					item.Number = ++number;
				text.AppendLine(item.Number > 0 ? $"  {item.Number}. {item.Text}" : $"  {item.Text}");
			}
			return text.ToString().TrimEnd();
		}

		private void Add(Item item) => _items.Add(item);

		private void Walk(Element element, int depth)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			if (depth > 60)
				return;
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
				// A list view of the app's that its platform handler draws from ItemsSource (no template): a line per item, its title.
				case View list when ((IVisualTreeElement)list).GetVisualChildren().Count == 0 && list.GetType().GetProperty("ItemsSource")?.GetValue(list) is IEnumerable items:
					foreach (var item in items.Cast<object>().ToList())
						Add(new Item { Text = $"(item) {item?.GetType().GetProperty("Title")?.GetValue(item) ?? item}" });
					return;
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
				var view = ItemView(itemsView, item);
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

		private static void Select(SelectableItemsView view, object item)
		{
			if (view.SelectionMode == SelectionMode.Multiple)
				view.SelectedItems.Add(item);
			else
				view.SelectedItem = item;
		}

		private View ItemView(ItemsView itemsView, object item)
		{
			if (item == null || itemsView.ItemTemplate == null)
				return null;
			if (_itemViews.TryGetValue(item, out var cached))
				return cached;
			var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
			var content = template?.CreateContent();
			var view = content as View ?? (content as ViewCell)?.View;
			if (view == null)
				return null;
			view.BindingContext = item;
			view.Parent = itemsView;
			_itemViews.AddOrUpdate(item, view);
			return view;
		}
	}
}
