using View = global::Android.Views.View;

namespace Ralmetra.Extensions
{
	/// <summary>
	/// The view lookups of the older app's fragments and dialogs, as ActivityExtensions does for activities.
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
		/// Makes the view visible.
		/// </summary>
		public static void Show(this View view)
		{
			view.Visibility = global::Android.Views.ViewStates.Visible;
		}

		/// <summary>
		/// Takes the view out of the layout (gone, leaving no space).
		/// </summary>
		public static void Hide(this View view)
		{
			view.Visibility = global::Android.Views.ViewStates.Gone;
		}
	}
}
