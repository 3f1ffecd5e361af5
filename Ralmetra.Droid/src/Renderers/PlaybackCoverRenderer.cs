/*
 * Shows a PlaybackCover element on Android as a native PlaybackCoverLayout: a cover image loaded
 * through Glide, an optional sample text, and a sleep-mode overlay with a donut progress, a
 * time-left text and a cancel button. OnElementChanged builds a fresh layout, copies the element's
 * sample, sleep-mode and theme values into it, starts an image load and hooks the overlay's clicks
 * to the element's cancel command. After that, OnElementPropertyChanged pushes each changed
 * property into the one view it affects. Image loads choose a Glide request by source type and
 * apply it only while the layout exists.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Request;
using Com.Github.Lzyzsd.Circleprogress;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Theme;
using Ralmetra.Utils;
using Optional;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Xamarin.Forms.Platform.Android;
using ResourceView = Ralmetra.Resource.Id;
using DonutProgress = Com.Github.Lzyzsd.Circleprogress.DonutProgress;

namespace Ralmetra.Droid.Renderers
    {
    public class PlaybackCoverRenderer : ViewRenderer<PlaybackCover, PlaybackCoverLayout>
        {
        /// <summary>
        /// Set by CreateNativeControl and read by every update method, so none of them can run
        /// before a new element has built the layout.
        /// </summary>
        private PlaybackCoverLayout _coverLayout;

        public PlaybackCoverRenderer(Context context)
            : base(context)
            { }

        /// <summary>
        /// Returns a request that loads the drawable id when it is non-zero, at immediate priority,
        /// and otherwise loads the file path. It always yields Some. When called from LoadViaGlide
        /// the id is 0, because a non-zero id is loaded and returned earlier.
        /// </summary>
        private static Option<RequestBuilder> HandleFileImageSource(int sourceDrawable, RequestManager request, FileImageSource fileSource)
            {
            RequestBuilder requestBuilder;
            if (sourceDrawable != 0)
                {
                requestBuilder = request.AsBitmap()
                                        .Load(sourceDrawable)
                                        .SetPriority(Priority.Immediate);
                }
            else
                {
                var imageFile = fileSource.File;
                requestBuilder = request.AsBitmap()
                                        .Load(imageFile);
                }

            return Option.Some(requestBuilder);
            }

        /// <summary>
        /// Loads the URI as its original string, exactly as it was given, and always yields Some.
        /// </summary>
        private static Option<RequestBuilder> HandleUriImageSource(UriImageSource uriSource, RequestManager request)
            {
            var uri = uriSource.Uri.OriginalString;
            return Option.Some(request.AsBitmap().Load(uri));
            }

        /// <summary>
        /// Reads the whole stream into memory and loads the bytes. It yields None when the stream
        /// is null or when the element's Source is no longer this source after the await. A stream
        /// that finishes after the source has changed therefore cannot replace the newer image.
        /// </summary>
        private static async Task<Option<RequestBuilder>> HandleStreamImageSource(StreamImageSource streamSource, RequestManager request, PlaybackCover element)
            {
            var cancellationToken = System.Threading.CancellationToken.None;
            using (var memoryStream = new MemoryStream())
                {
                using (var stream = await streamSource.Stream(cancellationToken))
                    {
                    if (cancellationToken.IsCancellationRequested || (stream == null) || (streamSource != element?.Source))
                        {
                        return Option.None<RequestBuilder>();
                        }

                    stream.CopyTo(memoryStream);
                    // ToArray hands Glide its own byte array, which is still valid after both
                    // streams are disposed at the end of the using blocks.
                    return Option.Some(request.AsBitmap().Load(memoryStream.ToArray()));
                    }
                }
            }

        /// <summary>
        /// Keeps the layout in _coverLayout as well as returning it, and the rest of the renderer
        /// works through that field.
        /// </summary>
        protected override PlaybackCoverLayout CreateNativeControl()
            {
            _coverLayout = new PlaybackCoverLayout(Context);
            return _coverLayout;
            }

        protected override void OnElementChanged(ElementChangedEventArgs<PlaybackCover> e)
            {
            base.OnElementChanged(e);
            // Detaches the click handlers from the current layout before a new one replaces it, so
            // the old views no longer run the cancel command.
            e.OldElement.SomeNotNull().MatchSome(_ => {
                                                      _coverLayout.CancelSleepModeButton.Click       -= CancelSleepModeClick;
                                                      _coverLayout.SleepModeContainer.Click          -= CancelSleepModeClick;
                                                      });
            e.NewElement.SomeNotNull().MatchSome(element => {
                                                             var newElement = e.NewElement;
                                                             // Each new element gets a new layout, and
                                                             // CreateNativeControl also swaps _coverLayout to
                                                             // point at it.
                                                             var coverLayout = CreateNativeControl();
                                                             SetNativeControl(coverLayout);
                                                             coverLayout.FragmentTextView.Text = newElement.SampleText;
                                                             coverLayout.FragmentTextView.Visibility = newElement.IsSampleVisible
                                                                                                           ? ViewStates.Visible
                                                                                                           : ViewStates.Gone;
                                                             UpdateSleepMode(newElement);
                                                             UpdateTheme(element.SleepModeTheme);
                                                             // Starts the load without blocking the UI thread; for
                                                             // stream sources the stream is read before the load
                                                             // is queued.
                                                             _ = LoadViaGlide(newElement.Source);
                                                             // The handlers are attached to the new layout; the
                                                             // removal above undoes exactly these two
                                                             // subscriptions.
                                                             _coverLayout.CancelSleepModeButton.Click += CancelSleepModeClick;
                                                             _coverLayout.SleepModeContainer.Click    += CancelSleepModeClick;
                                                             });
            }

        /// <summary>
        /// Colours the overlay background, then looks up each themed child by id inside the overlay
        /// and styles it only if the lookup finds it. The button's fill and border both take
        /// BackgroundColor, and the donut's unfinished stroke takes the same colour as an ARGB int.
        /// </summary>
        private void UpdateTheme(SleepModeTheme theme)
            {
            _coverLayout.SleepModeContainer.SetBackgroundColor(theme.OverlayColor.ToAndroid());

            _coverLayout.SleepModeContainer.FindViewById<DroidRoundedButton>(Resource.Id.cancelSleepModeButton)
                        .SomeNotNull()
                        .MatchSome((DroidRoundedButton roundedButton) => {
                                       roundedButton.BackgroundColor = theme.BackgroundColor.ToFormsColor();
                                       roundedButton.BorderColor = theme.BackgroundColor.ToFormsColor();
                                   });

            _coverLayout.SleepModeContainer.FindViewById<DonutProgress>(Resource.Id.sleepDonutProgress)
                        .SomeNotNull()
                        .MatchSome((DonutProgress donutProgress) =>
                                   {
                                       donutProgress.UnfinishedStrokeColor = theme.BackgroundColor.ToAndroid()
                                                                                   .ToArgb();
                                   });

            _coverLayout.SleepModeContainer.FindViewById<DroidFastImage>(Resource.Id.clockView)
                        .SomeNotNull()
                        .MatchSome((DroidFastImage clockImage) => clockImage.SetColorFilter(theme.ImageColor.ToAndroid()));

            _coverLayout.SleepModeContainer.FindViewById<TextView>(Resource.Id.sleepWarningText)
                        .SomeNotNull()
                        .MatchSome((TextView textView) => textView.SetTextColor(theme.TextColor.ToAndroid()));
            }

        /// <summary>
        /// Both the cancel button and the whole overlay container use this handler, so a tap
        /// anywhere on the overlay cancels. Nothing happens when the element has no command.
        /// </summary>
        private void CancelSleepModeClick(object sender, EventArgs e)
            {
            Element.SleepModeCancelCommand?.Execute(Element.SleepModeCancelCommandParameter);
            }

        /// <summary>
        /// Shows or hides the overlay and sets its progress and text from the element in one pass;
        /// property changes later update these three pieces one at a time.
        /// </summary>
        private void UpdateSleepMode(PlaybackCover playbackCover)
            {
            _coverLayout.SleepModeContainer.Visibility = playbackCover.IsSleepModeActive
                                                             ? ViewStates.Visible
                                                             : ViewStates.Gone;
            _coverLayout.DonutProgress.Progress = playbackCover.SleepModeProgress;
            _coverLayout.TimeLeftTextView.Text = playbackCover.SleepModeText;
            }

        /// <summary>
        /// Callers discard the returned task, so every exception is caught and logged here rather
        /// than left unobserved. A load starts only when Context is an Activity that is neither
        /// finishing nor destroyed; any other case logs and returns.
        /// </summary>
        private async Task LoadViaGlide(ImageSource source)
            {
            try
                {
                if (Context is global::Android.App.Activity activity)
                    {
                    if (activity.IsFinishing)
                        {
                        this.LogDebug($"Activity of type `{activity.GetType().FullName}` is finishing, aborting image load for `{source}`.");
                        return;
                        }

                    if (activity.IsDestroyed)
                        {
                        this.LogDebug($"Activity of type `{activity.GetType().FullName}` is destroyed, aborting image load for `{source}`.");
                        return;
                        }
                    }
                else
                    {
                    this.LogDebug($"Context `{Context}` is not an Android.App.Activity, aborting image load for `{source}`.");
                    return;
                    }

                var request = Glide.With(Context);
                var requestOptions = new RequestOptions();
                var drawableId = 0;

                if (source is FileImageSource fileImageSource)
                {
                    // No resource maps to 0 through ValueOr. A non-zero id goes straight into the
                    // cover view at immediate priority and skips the default options below.
                    var resourceDrawableId = fileImageSource.GetResourceDrawable();
                    drawableId = resourceDrawableId.ValueOr(0);

                    if (drawableId != 0)
                    {
                        request.Load(drawableId)
                            .SetPriority(Priority.Immediate).Into(_coverLayout.CoverView);
                        return;
                    }
                }

                request.ApplyDefaultRequestOptions(requestOptions);

                // A source of any other type throws; a null source also lands in the discard arm,
                // because type patterns never match null. The outer catch logs the exception.
                var imageRequestOption = source switch {
                    FileImageSource fileSource => HandleFileImageSource(drawableId, request, fileSource),
                    UriImageSource uriSource => HandleUriImageSource(uriSource, request),
                    StreamImageSource streamSource => await HandleStreamImageSource(streamSource, request, Element),
                    _ => throw new ArgumentOutOfRangeException(nameof(source))
                };

                // Merge pairs the layout with the request builder, so Into runs only when both are
                // present. A stream source that returned None leaves the current image in place.
                _coverLayout.SomeNotNull()
                            .Merge(imageRequestOption)
                            .MatchSome(optionValue => {
                                           var (playbackCoverLayout, requestBuilder) = optionValue;
                                           try
                                               {
                                               // Errors raised while starting the load into the
                                               // cover view are logged here, so the outer catch
                                               // never sees them.
                                               requestBuilder.Into(playbackCoverLayout.CoverView);
                                               }
                                           catch (Exception ex)
                                               {
                                               this.LogWarning($"Unexpected exception: {ex}");
                                               }
                                           });
                }
            catch (Exception ex)
                {
                this.LogWarning($"Unexpected exception: {ex}");
                }
            }

        /// <summary>
        /// Each case updates only the view tied to that property. Sleep-mode activation only
        /// toggles visibility, while progress and text arrive through their own cases. A new Source
        /// starts another load without waiting for the earlier one.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null)
            {
                return;
            }

            switch (e.PropertyName)
                {
                    case nameof(PlaybackCover.Source):
                        _ = LoadViaGlide(Element.Source);
                        break;
                    case nameof(PlaybackCover.IsSampleVisible):
                        _coverLayout.FragmentTextView.Visibility = Element.IsSampleVisible
                                                                           ? ViewStates.Visible
                                                                           : ViewStates.Gone;
                        break;
                    case nameof(PlaybackCover.IsSleepModeActive):
                        _coverLayout.SleepModeContainer.Visibility = Element.IsSleepModeActive
                                                                         ? ViewStates.Visible
                                                                         : ViewStates.Gone;
                        break;
                    case nameof(PlaybackCover.SleepModeProgress):
                        _coverLayout.DonutProgress.Progress = Element.SleepModeProgress;
                        break;
                    case nameof(PlaybackCover.SleepModeText):
                        _coverLayout.TimeLeftTextView.Text = Element.SleepModeText;
                        break;
                    case nameof(PlaybackCover.SleepModeTheme):
                        UpdateTheme(Element.SleepModeTheme);
                        break;
                }
            }
        }
    }
