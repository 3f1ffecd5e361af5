/*
 * Loads the image of a FastImage control into an Android ImageView through Glide. LoadViaGlide is
 * the entry point: it clears the view for a null or empty file source, and stops when the view's
 * handle is gone or its activity is finishing or destroyed. When a bundled drawable is found and
 * no size or circle crop is asked, it loads that drawable straight into the view. Otherwise it
 * builds RequestOptions for size, error and placeholder drawables, picks a bitmap request builder
 * by source type, and loads either synchronously at a fixed size or through CustomTarget, which
 * re-measures the control when the bitmap arrives. Drawable-name lookups are cached in
 * NameToResourceIdMap, which all callers share.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Java.Util.Concurrent;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Xamarin.Forms.Platform.Android;
using IList = Java.Util.IList;
using Priority = Bumptech.Glide.Priority;
using RequestManager = Bumptech.Glide.RequestManager;

namespace Ralmetra.Droid.Renderers
{
    public static class FastImageGlideExtensions
    {
        private const string Tag = nameof(FastImageGlideExtensions);
        private const string HttpPrefix = "http://";
        private const string HttpsPrefix = "https://";

        /// <summary>
        /// Static cache from drawable file name to Android resource id, shared by all images and
        /// threads. ApplyErrorPlaceholder and ApplyPlaceholder also store ids of 0, while
        /// GetResourceDrawable stores only non-zero ids. A name first cached as 0 by a placeholder
        /// lookup is therefore later returned as None by GetResourceDrawable without a new lookup.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> NameToResourceIdMap =
            new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Checks if the Glide context is valid for loading an image.
        /// </summary>
        /// <param name="imageView">The Android ImageView that will display the image.</param>
        /// <param name="source">The Xamarin.Forms ImageSource to be loaded.</param>
        /// <returns>True if the context is valid and safe for Glide loading, otherwise false.</returns>
        private static bool IsValidGlideContext(ImageView imageView, ImageSource source)
        {
            // A zero Handle means the view's Java object has been released, so loading into it
            // would fail.
            if (imageView.Handle == IntPtr.Zero)
            {
                Tag.LogDebug(
                    $"imageView.Handle is IntPtr.Zero, aborting image load for `{source}`.");
                return false;
            }

            var context = imageView.Context;
            // check if the associated activity is valid to use
            if (context is global::Android.App.Activity activity)
            {
                if (activity.IsFinishing)
                {
                    Tag.LogDebug(
                        $"Activity of type {activity.GetType().FullName} is finishing, aborting image load for {source}");
                    return false;
                }

                if (activity.IsDestroyed)
                {
                    Tag.LogDebug(
                        $"Activity of type {activity.GetType().FullName} is destroyed, aborting image load for {source}");
                    return false;
                }
            }

            // A themed wrapper is checked as well, because its BaseContext can be the activity
            // when the view's own context is not one.
            if (context is ContextThemeWrapper wrapper &&
                wrapper.BaseContext is global::Android.App.Activity baseActivity)
            {
                if (baseActivity.IsFinishing || baseActivity.IsDestroyed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Main method that orchestrates the image loading process.
        /// </summary>
        public static async Task LoadViaGlide(this ImageView imageView, FastImage image)
        {
            try
            {
                var imageSource = image.Source;

                // Order matters: an empty source clears the view even when the context is invalid,
                // and the context check runs before any Glide call is made.
                if (TryHandleEmptyImageSource(imageView, imageSource) || !IsValidGlideContext(imageView, imageSource))
                {
                    return;
                }

                // The request manager is activity-scoped, so the options set below are applied to
                // this one request's builder rather than to the manager.
                var requestManager = Glide.With(imageView.Context);
                var requestOptions = new RequestOptions();

                // Extract common parameters
                var widthRequest = (int) imageView.Context.ToPixels(image.ImageWidthRequest);
                var heightRequest = (int) imageView.Context.ToPixels(image.ImageHeightRequest);

                // This also sets sourceDrawable to the bundled resource id or 0, and that id later
                // chooses both the builder and the load path.
                if (TryLoadLocalDrawable(image, widthRequest, heightRequest, requestManager, imageView, out var sourceDrawable))
                {
                    return;
                }

                // Configure RequestOptions
                ApplySizeOverride(requestOptions, widthRequest, heightRequest);
                ApplyErrorPlaceholder(requestOptions, image.Error);
                ApplyPlaceholder(requestOptions, image.Placeholder);
                // The filled-in options are applied to the builder created below.

                // Build the request
                var builderOption = await GetRequestBuilder(image, (int) sourceDrawable, requestManager);

                // Load the image
                builderOption.Match(
                    async builder =>
                    {
                        // The lambda catches its own exceptions, because failures inside an async
                        // lambda passed to Match do not come back through the outer try.
                        try
                        {
                            builder = builder.Apply(requestOptions);
                            builder = ApplyCircleCrop(builder, image.IsCircleCrop);
                            await LoadImage(imageView, image, (int)sourceDrawable, widthRequest, heightRequest, builder);
                        }
                        catch (Exception ex)
                        {
                            Tag.LogWarning("LoadViaGlide load image exception", ex);
                        }
                    },
                    () =>
                    {
                        // None comes from an unsupported source type, or from a stream that was
                        // null or whose source was replaced while it was read. The view is cleared
                        // rather than left showing the previous image.
                        Clear(imageView);
                    });
            }
            catch (Exception ex)
            {
                Tag.LogWarning("LoadViaGlide exception", ex);
            }
        }
        #region Helper Methods

        /// <summary>
        /// Returns true, after clearing the view, only when the source is null or a FileImageSource
        /// with an empty File. Every other source, including URIs and streams, goes on to load.
        /// </summary>
        private static bool TryHandleEmptyImageSource(ImageView imageView, ImageSource source)
        {
            if (source is FileImageSource fileImageSource && !string.IsNullOrEmpty(fileImageSource.File) ||
                source is not FileImageSource && source != null)
            {
                return false;
            }

            Clear(imageView);
            return true;
        }

        private static bool TryLoadLocalDrawable(
            FastImage image,
            int widthRequest,
            int heightRequest,
            RequestManager requestManager,
            ImageView imageView,
            out int sourceDrawable)
        {
            // Non-file sources never take the direct path and report resource id 0.
            if (!(image.Source is FileImageSource fileImageSource))
            {
                sourceDrawable = 0;
                return false;
            }

            sourceDrawable = GetResourceDrawable(fileImageSource).ValueOr(0);
            // The direct load skips all RequestOptions, so it is taken only for a found resource
            // with both size requests at 0 and no circle crop. A found id at 0x0 without crop
            // loads here, while 48x0 or a circle crop falls through with the id kept.
            if (sourceDrawable == 0 || widthRequest != 0 || heightRequest != 0 || image.IsCircleCrop)
            {
                return false;
            }

            requestManager
                .Load(sourceDrawable)
                .SetPriority(Priority.Immediate)
                .Into(imageView);

            return true;
        }

        private static void ApplySizeOverride(RequestOptions requestOptions, int widthRequest, int heightRequest)
        {
            // There is no override unless both sizes are positive, and then Glide sizes to the
            // target. For example, 100x50 calls Override(100, 50), while 100x100 calls the
            // single-value Override(100), which uses that value for both sides.
            if (widthRequest <= 0 || heightRequest <= 0)
            {
                return;
            }

            if (widthRequest != heightRequest)
            {
                requestOptions.Override(widthRequest, heightRequest);
            }
            else
            {
                requestOptions.Override(widthRequest);
            }
        }

        private static void ApplyErrorPlaceholder(RequestOptions requestOptions, ImageSource errorImageSource)
        {
            if (!(errorImageSource is FileImageSource fileImageSource))
            {
                return;
            }

            // The lookup result is cached even when it is 0, and a 0 means no error drawable is
            // set.
            if (!NameToResourceIdMap.TryGetValue(fileImageSource.File, out var defaulImagetResourceId))
            {
                defaulImagetResourceId = ResourceManager.GetDrawableByName(fileImageSource.File);
                NameToResourceIdMap.TryAdd(fileImageSource.File, defaulImagetResourceId);
            }

            if (defaulImagetResourceId != 0)
            {
                requestOptions.Error(defaulImagetResourceId);
            }
        }

        private static void ApplyPlaceholder(RequestOptions requestOptions, ImageSource placeholderImageSource)
        {
            if (!(placeholderImageSource is FileImageSource fileImageSource))
            {
                return;
            }

            // This is the same cached lookup as for the error drawable; a 0 id leaves no
            // placeholder.
            if (!NameToResourceIdMap.TryGetValue(fileImageSource.File, out var defaulImagetResourceId))
            {
                defaulImagetResourceId = ResourceManager.GetDrawableByName(fileImageSource.File);
                NameToResourceIdMap.TryAdd(fileImageSource.File, defaulImagetResourceId);
            }

            if (defaulImagetResourceId != 0)
            {
                requestOptions.Placeholder(defaulImagetResourceId);
            }
        }

        private static async Task<Option<RequestBuilder>> GetRequestBuilder(
            Image image,
            int sourceDrawable,
            RequestManager requestManager)
        {
            var source = image.Source;

            // Case order matters. A file source with a resolved resource id loads that id at
            // immediate priority before the general file case, which hands the file name to Glide.
            // Any other source type falls through to None.
            switch (source)
            {
                case FileImageSource fileImageSource when sourceDrawable != 0:
                    return Option.Some(requestManager.AsBitmap().SetPriority(Priority.Immediate)
                        .Load(sourceDrawable));
                case FileImageSource fileImageSource:
                    return Option.Some(requestManager.AsBitmap().Load(fileImageSource.File));
                case UriImageSource uriImageSource:
                    // OriginalString passes the URI text exactly as it was given.
                    return Option.Some(requestManager.AsBitmap().Load(uriImageSource.Uri.OriginalString));
                case StreamImageSource streamImageSource:
                    var cancellationToken = System.Threading.CancellationToken.None;
                    using (var memoryStream = new System.IO.MemoryStream())
                    using (var stream = await streamImageSource.Stream(cancellationToken))
                    {
                        // The stream is checked only after the await. If it came back null, or the
                        // control's Source changed while it was awaited, the result is dropped as
                        // None.
                        if (cancellationToken.IsCancellationRequested || stream == null || source != image.Source)
                        {
                            return Option.None<RequestBuilder>();
                        }

                        stream.CopyTo(memoryStream);
                        // The stream is read in full, and ToArray copies the bytes out before the
                        // using blocks dispose both streams.
                        return Option.Some(requestManager.AsBitmap().Load(memoryStream.ToArray()));
                    }
            }

            return Option.None<RequestBuilder>();
        }

        private static RequestBuilder ApplyCircleCrop(RequestBuilder requestBuilder, bool isCircleCrop)
        {
            if (requestBuilder == null)
            {
                throw new ArgumentNullException(nameof(requestBuilder));
            }

            if (!isCircleCrop)
            {
                return requestBuilder;
            }

            return requestBuilder.Apply(RequestOptions.CircleCropTransform());
        }

        private static async Task LoadImage(
            ImageView imageView,
            FastImage image,
            int sourceDrawable,
            int widthRequest,
            int heightRequest,
            RequestBuilder builder)
        {
            // The synchronous fixed-size load is used only for a bundled resource with both sizes
            // positive, for example a found id at 96x96. URIs, streams and unsized files go
            // through CustomTarget and let Glide size to the view.
            if (sourceDrawable != 0 && widthRequest > 0 && heightRequest > 0)
            {
                await LoadLocalImageDirectly(imageView, image, builder, widthRequest, heightRequest);
            }
            else
            {
                var customTarget = new CustomTarget(imageView, image);
                builder.Into(customTarget);
            }
        }

        private static async Task LoadLocalImageDirectly(ImageView imageView, FastImage image, RequestBuilder builder, int widthRequest,
            int heightRequest)
        {
            SemaphoreSlim semaphore = new SemaphoreSlim(1,1);
            ObservableFactory.CreateUnit(() =>
            {
                try
                {
                    // Submit asks for a bitmap at exactly the requested pixel size, and Get blocks
                    // until it is decoded. For that reason this runs inside the work built by
                    // ObservableFactory.CreateUnit and started by RunInTaskObserveOnTask.
                    var futureTarget = builder.SetPriority(Priority.Immediate)
                        .Submit(widthRequest, heightRequest);

                    var bitmap = futureTarget.Get() as Bitmap;

                    // The view is touched only on the main thread. The handle is checked again
                    // because the view may have been released while the bitmap decoded, and the
                    // measure is invalidated so layout picks up the new bitmap size.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            if (imageView.Handle == IntPtr.Zero)
                            {
                                return;
                            }

                            imageView.SetImageBitmap(bitmap);
                            ((IVisualElementController) image).InvalidateMeasure(InvalidationTrigger.MeasureChanged);
                        }
                        finally
                        {
                            semaphore.Release();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Each exit releases the semaphore once: the finally after the main-thread
                    // update, or this catch when Submit or Get throws before that update is
                    // queued.
                    Tag.LogDebug($"SetBitmapSync exception: {ex}");
                    semaphore.Release();
                }
            }).RunInTaskObserveOnTask().Subscribe();
            await semaphore.WaitAsync();
        }

        public static Option<int> GetResourceDrawable(
            this FileImageSource drawableFileSource)
        {
            var imageFile = drawableFileSource.File;

            // This flag is true when the name contains no '/' at all, because Split then yields
            // one part. For example, "icon" qualifies and "img/icon" does not.
            var fileNameContainsSlash = imageFile.Split('/').Length == 1;

            if (!NameToResourceIdMap.TryGetValue(imageFile, out var defaulImagetResourceId) &&
                fileNameContainsSlash &&
                !imageFile.StartsWith(HttpPrefix) &&
                !imageFile.StartsWith(HttpsPrefix)
               )
            {
                defaulImagetResourceId = ResourceManager.GetDrawableByName(drawableFileSource.File);
                // Only non-zero ids are cached here, so a name that is not found is looked up
                // again on every call.
                if (defaulImagetResourceId != 0)
                {
                    NameToResourceIdMap.TryAdd(drawableFileSource.File, defaulImagetResourceId);
                }

                return defaulImagetResourceId.SomeWhen(x => x != 0);
            }

            return defaulImagetResourceId.SomeWhen(x => x != 0);
        }

        /// <summary>
        /// Clears the image associated with an <see cref="ImageView"/>.
        /// </summary>
        /// <param name="imageView">The <see cref="ImageView"/> from which to clear the image.</param>
        private static void Clear(ImageView imageView)
        {
            imageView.SetImageBitmap(null);
        }
        #endregion

        /// <summary>
        /// Custom target with a callback to the <see cref="Controls.FastImage"/>
        /// </summary>
        private class CustomTarget : BitmapImageViewTarget
        {
            /// <summary>
            /// Held as an Option so OnDestroy can drop the control, after which later callbacks no
            /// longer invalidate its measure.
            /// </summary>
            private Option<FastImage> _fastImage;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="javaReference">Java reference.</param>
            /// <param name="transfer">Transfer.</param>
            protected CustomTarget(nint javaReference, global::Android.Runtime.JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="view">Image view.</param>
            /// <param name="fastImage">Fast image.</param>
            /// <exception cref="ArgumentNullException">ExceptionFastImage.</exception>
            public CustomTarget(ImageView view, FastImage fastImage) : base(view)
            {
                if (fastImage == null)
                {
                    throw new ArgumentNullException(nameof(fastImage));
                }

                this._fastImage = fastImage.Some();
            }

            /// <inheritdoc cref="SetDrawable"/>
            public override void SetDrawable(Drawable drawable)
            {
                base.SetDrawable(drawable);
                // The control is re-measured whenever Glide sets a placeholder, error or cleared
                // drawable, because its intrinsic size can change.
                this.InvalidateMeasure();
            }

            /// <inheritdoc cref="SetResource"/>
            protected override void SetResource(Bitmap resource)
            {
                // The loaded bitmap likewise triggers a re-measure once the base class has put it
                // into the view.
                base.SetResource(resource);
                this.InvalidateMeasure();
            }

            /// <summary>
            /// Invalidates the measure of the FastImage.
            /// </summary>
            private void InvalidateMeasure()
            {
                this._fastImage.MatchSome(fi =>
                    ((IVisualElementController) fi).InvalidateMeasure(InvalidationTrigger.MeasureChanged));
            }

            /// <inheritdoc cref="OnDestroy"/>
            public override void OnDestroy()
            {
                base.OnDestroy();
                this._fastImage = Option.None<FastImage>();
            }
        }
    }
}
