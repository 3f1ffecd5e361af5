using System;
using ImageView = global::Android.Widget.ImageView;
using View = global::Android.Views.View;
using ViewStates = global::Android.Views.ViewStates;
using ViewGroup = global::Android.Views.ViewGroup;

namespace Ralmetra.Extensions
{
	/// <summary>
	/// The view lookups of the older app's fragments and dialogs, as ActivityExtensions does for activities,
	/// and what they do to a whole view tree.
	/// </summary>
	public static class ViewExtensions
	{
		/// <summary>
		/// Looks the view up in the given view only once; later calls return the cached field.
		/// </summary>
		public static T FindById<T>(this View view, int id, ref T field)
			where T : View
		{
			if (field == null)
			{
				field = view.FindViewById<T>(id);
			}

			return field;
		}

		/// <summary>
		/// Enables or disables the group and every view below it, so a hidden bar takes no touches.
		/// </summary>
		public static void SetParentAndChildrenEnabled(this ViewGroup group, bool enabled)
		{
			group.ForEachInTree(v => v.Enabled = enabled);
		}

		/// <summary>
		/// Tiled bitmaps in a layered background can lose their repeat (an old platform fault): each bitmap layer is
		/// set to repeat again, on its own copy of the drawable state.
		/// </summary>
		public static void FixRepeatsInLayerBackground(this View view)
		{
			if (view?.Background is global::Android.Graphics.Drawables.LayerDrawable layers)
			{
				for (var i = 0; i < layers.NumberOfLayers; i++)
				{
					if (layers.GetDrawable(i) is global::Android.Graphics.Drawables.BitmapDrawable bitmap)
					{
						bitmap.Mutate();
						bitmap.SetTileModeXY(global::Android.Graphics.Shader.TileMode.Repeat, global::Android.Graphics.Shader.TileMode.Repeat);
					}
				}
			}
		}

		/// <summary>
		/// Applies computed visibility state based on the predicate
		/// </summary>
		/// <param name="view">The view to apply teh state to</param>
		/// <param name="predicate">Predicate to determine what should be the state</param>
		public static void SetVisibility(this View view, Func<bool> predicate)
		{
			// A false predicate gives Gone, not Invisible, so the view stops taking layout space.
			view.Visibility = predicate() ? ViewStates.Visible : ViewStates.Gone;
		}

		/// <summary>
		/// Makes the view visible.
		/// </summary>
		public static void Show(this View view)
		{
			view.Visibility = global::Android.Views.ViewStates.Visible;
		}

		/// <summary>
		/// Lets what lies under the web view show through its page (the product page's description).
		/// </summary>
		public static void FixTransparency(this global::Android.Webkit.WebView webView)
		{
			webView.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
		}

		public static bool IsVisible(this View view)
		{
			return view.Visibility == global::Android.Views.ViewStates.Visible;
		}

		/// <summary>
		/// Takes the view out of the layout (gone, leaving no space).
		/// </summary>
		public static void Hide(this View view)
		{
			view.Visibility = global::Android.Views.ViewStates.Gone;
		}

		/// <summary>
		/// Makes the view and every view under it unfocusable, so that a touch screen shows no focus.
		/// </summary>
		public static void RemoveFocusableAttributes(this View view)
		{
			view.ForEachInTree(v =>
			{
				v.Focusable = false;
				v.FocusableInTouchMode = false;
			});
		}

		/// <summary>
		/// Lets go of the images and backgrounds of the view and every view under it, when its
		/// screen's view is destroyed.
		/// </summary>
		public static void DisposeGraphicObjects(this View view)
		{
			view?.ForEachInTree(v =>
			{
				(v as ImageView)?.SetImageDrawable(null);
				v.Background = null;
			});
		}

		/// <summary>
		/// The top bar's tiled pattern behind the bars of the older app's screens (BaseActivity.SetTopBarBackground's).
		/// </summary>
		public static void SetTopBarBackground(this ViewGroup viewContainer)
		{
			var shelfTopbarImgDeco = global::Android.Graphics.BitmapFactory.DecodeResource(viewContainer.Resources, Resource.Drawable.pattern_topbar);
			var topbarPattern = new global::Android.Graphics.Drawables.BitmapDrawable(viewContainer.Resources, shelfTopbarImgDeco);
			topbarPattern.TileModeX = global::Android.Graphics.Shader.TileMode.Repeat;
			topbarPattern.TileModeY = global::Android.Graphics.Shader.TileMode.Mirror;
			if ((int) global::Android.OS.Build.VERSION.SdkInt >= 16)
			{
				viewContainer.Background = topbarPattern;
			}
			else
			{
				viewContainer.SetBackgroundDrawable(topbarPattern);
			}
			topbarPattern.Dispose();
		}

		private static void ForEachInTree(this View view, System.Action<View> action)
		{
			action(view);
			if (view is ViewGroup group)
			{
				for (int i = 0; i < group.ChildCount; i++)
				{
					group.GetChildAt(i).ForEachInTree(action);
				}
			}
		}
	}
}
