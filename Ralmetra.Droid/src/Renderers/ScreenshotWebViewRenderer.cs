/*
 * Shows a still snapshot of a web view's visible area and slides it off sideways whenever the
 * bound element raises AnimateSnapshotRequested. OnElementChanged moves the subscription from the
 * old element to the new one. The handler first checks whether the device counts as using gesture
 * navigation. It then draws the whole web view into a bitmap, crops the scrolled-to part, shows it
 * in the hidden image view and starts the slide. The slide's end handler hides and clears the
 * image view, so each request starts from a blank, hidden view with no offset.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;
using Platform = Xamarin.Essentials.Platform;

namespace Ralmetra.Droid.Renderers
{
	 public class ScreenshotWebViewRenderer : NativeRenderer<ScreenshotWebView, ImageView>
	 {
		  public ScreenshotWebViewRenderer(Context context) : base(context)
		  {
		  }

		  protected override ImageView CreateNativeControl()
		  {
				return new ImageView(Context) { Visibility = ViewStates.Gone };
		  }

		  protected override void OnElementChanged(ElementChangedEventArgs<ScreenshotWebView> e)
		  {
				base.OnElementChanged(e);

				// Creates the hidden image view only when no native control exists yet, so a
				// renderer reused for a new element keeps its view.
				NativeControl.MatchNone(() => SetNativeControl(CreateNativeControl()));

				if (e.HasOldElement())
				{
					 e.OldElement.AnimateSnapshotRequested -= OnAnimateSwipeRequested;
				}

				if (e.HasNewElement())
				{
					 e.NewElement.AnimateSnapshotRequested += OnAnimateSwipeRequested;
				}
		  }

		  private void OnAnimateSwipeRequested(object sender, AnimateSnapshotEventsArgs e)
		  {
				if (!IsGestureNavigationEnabled())
				{
					 return;
				}

				NativeControl.MatchSome(native =>
				{
					 // The snapshot needs the web view owned by a CatalogueWebViewRenderer; any
					 // other renderer type for e.View throws.
					 var renderer = e.View.GetOrCreateRenderer(Context).View as CatalogueWebViewRenderer;
					 if (renderer == null)
					 {
						  throw new ArgumentException("Cannot animate view with this renderer!");
					 }

					 var view = renderer.Control;

					 CreateBitmapFromWholeView(view).MatchSome(bitmap =>
					 {
						  var canvas = new Canvas(bitmap);
						  view.Draw(canvas);
						  // Crops the full drawing to the visible window: rows from ScrollY
						  // downward, MeasuredHeight pixels tall. With ScrollY 1200 and
						  // MeasuredHeight 800 it keeps rows 1200 to 1999; the full bitmap and its
						  // canvas are disposed once the crop exists.
						  var targetBitmap = Bitmap.CreateBitmap(bitmap, 0, view.ScrollY, bitmap.Width, view.MeasuredHeight);

						  canvas.Dispose();
						  bitmap.Dispose();

						  native.SetImageBitmap(targetBitmap);
						  native.Visibility = ViewStates.Visible;

						  AnimateImageView(native);
					 });
				});
		  }

		  /// <summary>
		  /// Allocates an ARGB bitmap without drawing into it. Its height is the larger of measured
		  /// and content height plus the scroll offset, so the crop at ScrollY stays inside it.
		  /// Measured 800, content 3000 and ScrollY 1200 give 4200 rows; a zero width or height
		  /// gives None and skips the snapshot.
		  /// </summary>
		  private static Option<Bitmap> CreateBitmapFromWholeView(WebView view)
		  {
				var width = view.Width;
				var height = view.MeasuredHeight < view.ContentHeight ? view.ContentHeight : view.MeasuredHeight;
				height += view.ScrollY;

				if (width <= 0 || height <= 0 || Bitmap.Config.Argb8888 == null)
				{
					 return Option.None<Bitmap>();
				}

				var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
				return bitmap.Some();
		  }

		  /// <summary>
		  /// Waits 200 ms, then over 200 ms moves the image along X from its current offset to its
		  /// own width, sliding it off to the right. The end handler hides the view, drops the
		  /// bitmap and resets the offset to 0 for the next snapshot.
		  /// </summary>
		  private static void AnimateImageView(ImageView native) =>
				ObjectAnimator.OfFloat(native, "TranslationX", native.Width).JavaCast<ObjectAnimator>().SomeNotNull().MatchSome(animator =>
				{
					 animator.SetDuration(200);
					 animator.StartDelay = 200;
					 animator.AnimationEnd += (o, args) =>
					 {
						  native.Visibility = ViewStates.Gone;
						  native.SetImageBitmap(null);
						  native.TranslationX = 0f;
					 };
					 animator.Start();
				});

		  /// <summary>
		  /// Low-end devices always get false. Galvorio devices are judged from window insets: on
		  /// Android 10 a zero stable bottom inset counts, on other versions a non-zero left
		  /// system-gesture inset. A missing window, decor view or insets, or any exception, gives
		  /// false. Other devices read the system integer config_navBarInteractionMode, and only
		  /// the value 2 counts; a missing resource gives false.
		  /// </summary>
		  private bool IsGestureNavigationEnabled()
		  {
				if (IsLowEndDevice())
				{
					 return false;
				}
				
				if (IsGalvorio())
				{
					Option<bool> isGestureNavigationEnabled =
						Platform.CurrentActivity.Window.SomeNotNull()
							.FlatMap(window => window.DecorView.SomeNotNull())
							.FlatMap(decorView => decorView.RootWindowInsets.SomeNotNull())
							.Map(insets =>
							{
								try
								{
									if (Build.VERSION.SdkInt == BuildVersionCodes.Q)
									{
										return insets.StableInsetBottom == 0;
									}

									return insets.GetInsets(WindowInsets.Type.SystemGestures()).Left != 0;
								}
								catch (Exception ex)
								{
									this.LogReport(ex, "Cannot get information about status of gesture navigation");
									return false;
								}
							});
					return isGestureNavigationEnabled.ValueOr(false);

				}

				var isGestureNavigationMode =
					Platform.CurrentActivity.Resources.SomeNotNull()
						.Map(resources =>
						{
							var id = resources.GetIdentifier("config_navBarInteractionMode", "integer", "android");
							if (id <= 0)
							{
								return false;
							}

							var navigationMode = resources.GetInteger(id);
							return navigationMode == 2;
						});
				return isGestureNavigationMode.ValueOr(false);
		  }

		  /// <summary>
		  /// Counts the device as low-end if any one of these holds: below Android 10, the system
		  /// low-RAM flag, a memory class under 256, or fewer than 8 processors. Android 12 with
		  /// memory class 512 and 6 cores is low-end because of the cores. An unavailable runtime
		  /// counts as 0 processors, and a missing activity manager or an exception also yields
		  /// true.
		  /// </summary>
		  private bool IsLowEndDevice() =>
				Platform.CurrentActivity.GetSystemService(Context.ActivityService).JavaCast<ActivityManager>().SomeNotNull()
					.Map(manager =>
					{
						try
						{
							var memoryClass = manager.MemoryClass;
							var processors = Java.Lang.Runtime.GetRuntime().SomeNotNull().Map(x => x.AvailableProcessors()).ValueOr(0);
							return Build.VERSION.SdkInt < BuildVersionCodes.Q ||
								   manager.IsLowRamDevice ||
								   memoryClass < 256 ||
								   processors < 8;
						}
						catch (Exception ex)
						{
							this.LogReport(ex, "Cannot get information about device for enabling animations in catalogue");
							return true;
						}
					}).ValueOr(true);

		  /// <summary>
		  /// Case-insensitive match on the manufacturer reported by the resolved IDeviceInfo; a
		  /// null manufacturer gives false.
		  /// </summary>
		  private static bool IsGalvorio() => IoCContainer.Instance.Resolve<IDeviceInfo>().Manufacturer.SomeNotNull()
				.Map(m => string.Compare(m, "GALVORIO", StringComparison.InvariantCultureIgnoreCase) == 0).ValueOr(false);
	 }
}
