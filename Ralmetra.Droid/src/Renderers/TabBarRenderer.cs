/*
 * Shows the element's ItemsSource as a scrollable row of Material tabs, one per item labelled with
 * its ToString, and runs ItemSelectedCommand with the item of a selected tab. Tabs are rebuilt
 * from scratch whenever the items change. Each rebuild reapplies font, margins and spacing,
 * because those are set on the individual tab views and not on the layout. Property changes go to
 * the matching update, and the Update methods do nothing until both element and control exist.
 */
using System.Collections;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Tabs;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
	[Preserve(AllMembers = true)]
	public class TabBarRenderer : ViewRenderer<TabBar, TabLayout>
	{
		public TabBarRenderer(Context context) : base(context)
		{
		}

		protected override TabLayout CreateNativeControl()
		{
			var tabLayout = new TabLayout(Context);
			tabLayout.SetBackgroundResource(Resource.Drawable.rounded_ripple_default);

			return tabLayout;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<TabBar> e)
		{
			base.OnElementChanged(e);

			// Builds the layout only on first use: full width, wrapped height, and scrollable mode
			// so tabs scroll rather than being fitted to the width. A reused renderer keeps its
			// layout.
			if (Control == null)
			{
				TabLayout tabLayout = CreateNativeControl();
				tabLayout.LayoutParameters = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent, GravityFlags.NoGravity);
				tabLayout.TabMode = TabLayout.ModeScrollable;
				SetNativeControl(tabLayout);
			}

			if (e.OldElement != null)
			{
				Control.TabSelected -= HandleTabSelected;
			}

			if (e.NewElement != null)
			{
				Control.TabSelected += HandleTabSelected;
			}

			// Colors go first and also apply the font; UpdateItems then rebuilds the tabs and
			// applies font, padding and spacing to them.
			UpdateItemTextColors();
			UpdateItems();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			switch (e.PropertyName)
			{
				case nameof(TabBar.ItemsSource):
					UpdateItems();
					break;
				case nameof(TabBar.FontFamily):
				case nameof(TabBar.FontSize):
					UpdateFont();
					break;
				case nameof(TabBar.Padding):
					UpdatePadding();
					break;
				case nameof(TabBar.Spacing):
					UpdateSpacing();
					break;
				case nameof(TabBar.SelectedItemTextColor):
				case nameof(TabBar.UnSelectedItemTextColor):
					UpdateItemTextColors();
					break;
			}
		}

		private void UpdateFont()
		{
			if (Control == null || Element == null)
			{
				return;
			}

			var font = Element.Font;
			Typeface? typeface = font.ToTypeface();
			float size = font.ToScaledPixel();

			for (int i = 0; i < Control.TabCount; i++)
			{
				// The layout's first child holds the tab views in tab order; each TextView inside
				// a tab gets the typeface, mixed case and the size in sp.
				var tab = (TabLayout.TabView)((ViewGroup)((ViewGroup)Control!.GetChildAt(0)!)!.GetChildAt(i)!)!;
				for (int x = 0; x < tab.ChildCount; x++)
				{
					if (tab.GetChildAt(x) is TextView textView)
					{
						textView.Typeface = typeface;
						textView.SetAllCaps(false);
						textView.SetTextSize(ComplexUnitType.Sp, size);
					}
				}
			}
		}

		private void UpdateItems()
		{
			if (Control == null || Element == null)
			{
				return;
			}

			// Every tab is removed first; a null ItemsSource leaves the bar empty and skips the
			// styling steps.
			Control.RemoveAllTabs();
			if (Element.ItemsSource != null)
			{
				foreach (var item in (IEnumerable)Element.ItemsSource)
				{
					Control.AddTab(Control.NewTab().SetText(item.ToString()));
				}

				UpdateFont();
				UpdatePadding();
				UpdateSpacing();
			}
		}

		/// <summary>
		/// Maps the element's Padding onto tab margins: left only on the first tab, right only on
		/// the last, and top and bottom on every tab. With 3 tabs and padding left 12, right 16,
		/// tab 0 gets left 12 and tab 2 gets right 16; a single tab gets both.
		/// </summary>
		private void UpdatePadding()
		{
			if (Control == null || Element == null)
			{
				return;
			}

			for (var i = 0; i < Control.TabCount; i++)
			{
				var tab = ((ViewGroup)((ViewGroup)Control!.GetChildAt(0)!)!.GetChildAt(i)!)!;
				var tabParams = (ViewGroup.MarginLayoutParams)tab.LayoutParameters!;
				var right = (i + 1) == Control.TabCount ? Context.ToPixels(Element.Padding.Right) : 0;
				var left = i == 0 ? Context.ToPixels(Element.Padding.Left) : 0;

				tabParams.RightMargin = (int)right;
				tabParams.LeftMargin = (int)left;
				tabParams.TopMargin = (int)Context.ToPixels(Element.Padding.Top);
				tabParams.BottomMargin = (int)Context.ToPixels(Element.Padding.Bottom);
				tab.LayoutParameters = tabParams;
				tab.RequestLayout();
			}
		}

		/// <summary>
		/// Gives every tab except the last a right margin of Spacing converted to pixels, and the
		/// last tab a right margin of 0. With 3 tabs and spacing 8, the margins are 8, 8 and 0
		/// before conversion.
		/// </summary>
		private void UpdateSpacing()
		{
			if (Control == null || Element == null)
			{
				return;
			}

			for (var i = 0; i < Control.TabCount; i++)
			{
				var tab = ((ViewGroup)((ViewGroup)Control!.GetChildAt(0)!)!.GetChildAt(i)!)!;
				var tabParams = (ViewGroup.MarginLayoutParams)tab.LayoutParameters!;
				double rightMargin = ((i + 1) < Control.TabCount) ? Context.ToPixels(Element.Spacing) : 0;
				tabParams.RightMargin = (int)rightMargin;
				tab.LayoutParameters = tabParams;
				tab.RequestLayout();
			}
		}

		private void HandleTabSelected(object sender, TabLayout.TabSelectedEventArgs e)
		{
			// The tab position indexes ItemsSource directly; a position beyond its count runs
			// nothing.
			var index = e.Tab!.Position;
			if (Element.ItemsSource != null && Element.ItemsSource.Count > index)
			{
				var item = Element.ItemsSource[index];
				Element.ItemSelectedCommand?.Execute(item);
			}
		}

		private void UpdateItemTextColors()
		{
			// Runs only when both element and control exist, and passes the unselected color first
			// and the selected color second.
			Element.SomeNotNull()
			.Merge(Control.SomeNotNull())
			.MatchSome(controls =>
			 {
				 (var element, var control) = controls;
				 control.SetTabTextColors(
						element.UnSelectedItemTextColor.ToAndroid(),
						element.SelectedItemTextColor.ToAndroid()
					 );
			 });
			UpdateFont();
		}
	}
}
