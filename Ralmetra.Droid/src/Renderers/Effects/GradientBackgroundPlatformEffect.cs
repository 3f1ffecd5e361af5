/*
 * Paints the element's native view with a top-to-bottom gradient taken from an image's dominant
 * color, covered by a flat overlay chosen by whether that color is dark. UpdateBackground reads
 * the image source from GradientBackgroundEffect and loads it as a Bitmap off the UI thread. Back
 * on the UI thread, it extracts a palette, builds both layers and stacks them in a LayerDrawable.
 * It runs on attach and again whenever the element's BackgroundColor changes, so it replaces the
 * background that change would set. Load failures are logged and leave the background as it was.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using ColorThiefDotNet;
using Google.Android.Material.Color;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Theme;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Color = Microsoft.Maui.Graphics.Color;
using Stream = System.IO.Stream;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class GradientBackgroundPlatformEffect : PlatformEffect
    {
        /// <summary>
        /// Amount added to the dominant color's luminosity for the top stop and subtracted for the
        /// bottom stop. For example, a luminosity of 0.5 gives 0.6 at the top and 0.4 at the
        /// bottom.
        /// </summary>
        private const double BackgroundLuminosityLevel = 0.1;

        /// <summary>
        /// The client is created on first use, which happens only when a remote image is
        /// downloaded.
        /// </summary>
        private readonly Lazy<HttpClient> _httpClientLazy
            = new Lazy<HttpClient>(() => HttpHandlerFactory.CreateClient(HttpHandlerKind.ReadShortLivedCache));

        private HttpClient HttpClient => _httpClientLazy.Value;
        
        protected override void OnAttached()
        {
            UpdateBackground();
        }

        private void UpdateBackground()
        {
            var imageSource = GradientBackgroundEffect.GetImageUrl(Element);

            // Without an image source, the current background is left untouched.
            if (imageSource == null)
            {
                return;
            }

            // Loading runs in a task, while the result is observed on the UI thread because the
            // view is modified there.
            System.ObservableExtensions.Subscribe(Core.Utils.Client.ObservableFactory
                .CreateSingle(async() =>
                {
                    return await GetBitmapDrawableFromSource(imageSource);
                })
                .RunInTaskObserveOnUI(), bitmap =>
            {
                // A None result, from a failed or unsupported load, leaves the background
                // unchanged.
                bitmap.MatchSome(image =>
                {
                    var view = Control ?? Container;

                    var colorThief = new ColorThiefDotNet.ColorThief();
                    var dominantColors = colorThief.GetPalette(image, 5, 10, false);

                    // A dark dominant color gets the light overlay. A light dominant color, or an
                    // empty palette, gets the dark overlay.
                    var overlayColor = dominantColors.Any() && dominantColors.First().IsDark
                        ? AppTheme.Current.PlayerLightOverlayColor.ToAndroid()
                        : AppTheme.Current.PlayerDarkOverlayColor.ToAndroid();

                    // Only the first palette entry is used; an empty palette falls back to white.
                    var dominantColor = dominantColors.Any()
                        ? Color.FromArgb(dominantColors.First().Color.ToHexAlphaString())
                        : Colors.White;
                    
                    var backgroundStart = dominantColor.AddLuminosity((float)BackgroundLuminosityLevel);
                    var backgroundEnd = dominantColor.AddLuminosity((float)-BackgroundLuminosityLevel);

                    var backgroundColors = new[] {(int)backgroundStart.ToAndroid(), (int)backgroundEnd.ToAndroid()};
                    GradientDrawable gradientDrawable = new GradientDrawable(
                        GradientDrawable.Orientation.TopBottom,
                        backgroundColors);

                    // Using the same color at both ends gives a uniform tint rather than a second
                    // gradient.
                    var overlayColors = new[] { (int)overlayColor, (int)overlayColor };
                    GradientDrawable overlayDrawable = new GradientDrawable(
                        GradientDrawable.Orientation.TopBottom,
                        overlayColors);

                    // The overlay is the second layer, so it is drawn over the gradient.
                    view.Background = new LayerDrawable(new Drawable[] {gradientDrawable, overlayDrawable});
                });
            });
        }

        private async Task<Stream> ReceiveStream(string source)
        {
            // ResponseHeadersRead completes once the headers arrive, so the body is read as a
            // stream by the decoder instead of being buffered first.
            var response = await HttpClient.SendAsync(
                new HttpRequestMessage(HttpMethod.Get, source),
                HttpCompletionOption.ResponseHeadersRead);

            return await response.Content.ReadAsStreamAsync();
        }

        private async Task<Option<Bitmap>> GetBitmapDrawableFromSource(ImageSource source)
        {
            try
            {
                // File, URI and stream sources are decoded. Any other type falls through to None,
                // as does a decode that returns no bitmap.
                switch (source)
                {
                    case FileImageSource fileSource :
                        return BitmapFactory.DecodeFile(fileSource.File).SomeNotNull();
                    case UriImageSource uriSource :
                    {
                        using var stream  = await ReceiveStream(uriSource.Uri.AbsoluteUri);
                        
                        return BitmapFactory.DecodeStream(stream).SomeNotNull();
                    }
                    case StreamImageSource streamSource:
                    {
                        using var stream = await streamSource.Stream(CancellationToken.None);

                        return BitmapFactory.DecodeStream(stream).SomeNotNull();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from download, stream opening or decoding is logged and turned
                // into None.
                this.LogWarning(nameof(GetBitmapDrawableFromSource), e);
            }

            return Option.None<Bitmap>();
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                UpdateBackground();
            }
        }
    }
}
