// Stand-in for ContextMenu's ContextMenu.Views.SideContextMenuView (a Forms package no registry here
// serves), over MAUI's SwipeView: View is the row, ContextTemplate makes the view that a swipe to the
// left reveals beside it (bound to the row's item). One row is open at a time: opening one closes the
// row opened before it, which LastOpenedView keeps until it closes.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace ContextMenu.Views
{
	public class SideContextMenuView : SwipeView
	{
		public static readonly BindableProperty ContextTemplateProperty = BindableProperty.Create(nameof(ContextTemplate), typeof(DataTemplate), typeof(SideContextMenuView),
			propertyChanged: (bindable, _, template) => ((SideContextMenuView)bindable).RightItems = new SwipeItems(new[] { new SwipeItemView { Content = (View)((DataTemplate)template)?.CreateContent() } })
			{
				Mode = SwipeMode.Reveal
			});

		public SideContextMenuView()
		{
			SwipeEnded += (_, e) =>
			{
				if (!e.IsOpen)
				{
					Closed();
					return;
				}
				if (LastOpenedView != this)
					LastOpenedView?.ForceClose();
				LastOpenedView = this;
			};
		}

		public static SideContextMenuView LastOpenedView { get; private set; }

		public View View
		{
			get => Content;
			set => Content = value;
		}

		public DataTemplate ContextTemplate
		{
			get => (DataTemplate)GetValue(ContextTemplateProperty);
			set => SetValue(ContextTemplateProperty, value);
		}

		/// <summary>Closes the row's context view at once, without animation.</summary>
		public void ForceClose()
		{
			Close(false);
			Closed();
		}

		private void Closed()
		{
			if (LastOpenedView == this)
				LastOpenedView = null;
		}
	}
}
