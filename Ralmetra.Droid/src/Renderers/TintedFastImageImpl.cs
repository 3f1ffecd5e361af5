/*
 * Tints an image view with a source-in color filter and caches one filter per color, so repeated
 * calls with the same color reuse it. Dispose drops the view and disposes the cached filter; a
 * second Dispose does nothing.
 */
using System;
using Android.Graphics;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace Ralmetra.Droid.Renderers
{
	 internal class TintedFastImageImpl : IDisposable
	 {
		  private Option<global::Android.Widget.ImageView> _imageView;
		  private bool _isDisposed;

		  private Option<(Color, PorterDuffColorFilter)> _filter;
		  public TintedFastImageImpl(global::Android.Widget.ImageView imageView)
		  {
				if (imageView == null)
				{
					 throw new ArgumentNullException(nameof(imageView));
				}

				_imageView = imageView.Some();
		  }

		  public void UpdateTint(bool isTintEnabled, Color tintColor)
		  {
				// Disabled tint or a transparent color clears the filter on the view but keeps the
				// cached one for later.
				if (!isTintEnabled || tintColor.Equals(Color.Transparent))
				{
					 _imageView.MatchSome(iv => iv.ClearColorFilter());
					 return;
				}
				// Keeps the cached pair when its color matches and builds a new one otherwise: red
				// then red reuses the filter, red then blue creates a new one.
				_filter = 
					 _filter.Where(x => x.Item1 == tintColor)
						  .Or(() => (tintColor, new PorterDuffColorFilter(tintColor.ToAndroid(), PorterDuff.Mode.SrcIn)));

				_filter
					 .Map(x => x.Item2)
					 .MatchSome(filter =>
					 {
						 _imageView.MatchSome(iv => iv.SetColorFilter(filter));
					 });
		  }

		  public void Dispose()
		  {
				if (_isDisposed)
				{
					 return;
				}
				_isDisposed = true;

				_imageView = Option.None<global::Android.Widget.ImageView>();
				_filter.MatchSome(x => x.Item2.Dispose());
				_filter = Option.None<(Color, PorterDuffColorFilter)>();
		  }
	 }
}
