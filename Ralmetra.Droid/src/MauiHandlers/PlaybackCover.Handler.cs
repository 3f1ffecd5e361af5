/*
 * Android handler for a playback cover control that maps its cover image, sample text and
 * sleep-mode overlay onto a native cover layout. The property mapper sends each property change to
 * a static update method. ConnectHandler applies the current values and wires both the cancel
 * button and the overlay to the cancel command. Cover images are loaded with Glide: a drawable
 * resource is loaded directly, and a file, URI or stream source becomes a bitmap request sized
 * from the layout metrics. The layout created in CreatePlatformView is kept in a field that the
 * connect, theme, sleep-mode and load code all use.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Optional;
using Android.Views;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Com.Github.Lzyzsd.Circleprogress;
using Ralmetra.Controls;
using Ralmetra.Droid.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.UI;
using Ralmetra.Theme;
using Ralmetra.Views;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Ralmetra.Core.Utils.Client.Extensions;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls;
using DroidPlaybackCover = Ralmetra.Droid.Controls.PlaybackCoverLayout;
using PlaybackCover = Ralmetra.Controls.PlaybackCover;
using DonutProgress = Com.Github.Lzyzsd.Circleprogress.DonutProgress;
using Android.Widget;
using System.IO;
using Android.App;
using Microsoft.Maui.Graphics;
using Android.Content;

namespace Ralmetra.Droid.MauiHandlers;

public sealed class PlaybackCoverHandler : ViewHandler<PlaybackCover, DroidPlaybackCover>
{
    /// <summary>
    /// Built on the base view mapper, so standard view properties keep their default handling; each
    /// entry here runs when the named control property changes.
    /// </summary>
    private static readonly IPropertyMapper<PlaybackCover, PlaybackCoverHandler> PropertyMapper = 
        new PropertyMapper<PlaybackCover, PlaybackCoverHandler>(ViewMapper)
        {
            [nameof(PlaybackCover.Source)] = UpdateSource,
            [nameof(PlaybackCover.IsSampleVisible)] = UpdateIsSampleVisible,
            [nameof(PlaybackCover.IsSleepModeActive)] = UpdateIsSleepModeActive,
            [nameof(PlaybackCover.SleepModeProgress)] = UpdateSleepModeProgress,
            [nameof(PlaybackCover.SleepModeText)] = UpdateSleepModeText,
            [nameof(PlaybackCover.SleepModeTheme)] = UpdateSleepModeTheme
        };
    
    /// <summary>
    /// Set by CreatePlatformView, which MAUI calls before ConnectHandler, so the later members use
    /// it without a null check.
    /// </summary>
    private PlaybackCoverLayout? _coverLayout;

    private static void UpdateSource(PlaybackCoverHandler handler, PlaybackCover view)
    {
        // The mapper callback is synchronous, so the load is started without waiting; it logs
        // its own exceptions.
        _ = handler.LoadViaGlide(view.Source);
    }

    private static void UpdateIsSampleVisible(PlaybackCoverHandler handler, PlaybackCover view)
    {
        // Gone rather than Invisible, so the hidden sample label takes no space in the layout.
        handler.PlatformView.FragmentTextView.Visibility = 
            view.IsSampleVisible
                ? ViewStates.Visible
                : ViewStates.Gone;
    }

    private static void UpdateIsSleepModeActive(PlaybackCoverHandler handler, PlaybackCover view)
    {
        handler.PlatformView.SleepModeContainer.Visibility = 
            view.IsSleepModeActive
                ? ViewStates.Visible
                : ViewStates.Gone;
    }

    private static void UpdateSleepModeProgress(PlaybackCoverHandler handler, PlaybackCover view)
    {
        handler.PlatformView.DonutProgress.Progress = view.SleepModeProgress;
    }
    
    private static void UpdateSleepModeText(PlaybackCoverHandler handler, PlaybackCover view)
    {
        handler.PlatformView.TimeLeftTextView.Text = view.SleepModeText;
    }

    private static void UpdateSleepModeTheme(PlaybackCoverHandler handler, PlaybackCover view)
    {
        handler.UpdateTheme(view.SleepModeTheme);
    }

    /// <summary>
    /// Passing the static mapper to the base constructor is what links the update methods above to
    /// property changes.
    /// </summary>
    public PlaybackCoverHandler() : base(PropertyMapper) {}
    protected override DroidPlaybackCover CreatePlatformView()
    {
        _coverLayout = new DroidPlaybackCover(Context);
        return _coverLayout;
    }

    /// <summary>
    /// Builds a bitmap request: a non-zero drawable id is loaded with immediate priority, and
    /// otherwise the source's file path is loaded.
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
            string filePath = fileSource.File;

            requestBuilder = request.AsBitmap()
                .Load(filePath);
        }

        return requestBuilder.Some();
    }

    private static Option<RequestBuilder> HandleUriImageSource(UriImageSource uriSource, RequestManager request)
    {
        // OriginalString keeps the URI text exactly as it was given, rather than the normalised
        // form of the Uri.
        string url = uriSource.Uri.OriginalString;

        var requestBuilder = request.AsBitmap()
            .Load(url);

        return requestBuilder.Some();
    }

    /// <summary>
    /// Reads the whole stream into memory because the request is built from a byte array, not from
    /// the stream itself.
    /// </summary>
    private static async Task<Option<RequestBuilder>> HandleStreamImageSource(StreamImageSource streamSource, RequestManager request, PlaybackCover element)
    {
        CancellationToken token = CancellationToken.None;

        using var memoryStream = new MemoryStream();

        using var stream = await streamSource.Stream(token);

        // Returns None when the stream is null or the control's Source changed during the await,
        // so a superseded stream never replaces a newer cover.
        if (token.IsCancellationRequested || stream == null || streamSource != element?.Source)
            return Option.None<RequestBuilder>();

        await stream.CopyToAsync(memoryStream, token);

        var requestBuilder = request.AsBitmap()
            .Load(memoryStream.ToArray());

        return requestBuilder.Some();
    }

    protected override void ConnectHandler(DroidPlaybackCover platformView)
    {
        // Sample text has no mapper entry, so it is set only here, when the handler connects.
        platformView.FragmentTextView.Text = VirtualView.SampleText;
        
        platformView.FragmentTextView.Visibility = 
            VirtualView.IsSampleVisible
                ? ViewStates.Visible
                : ViewStates.Gone;
        
        UpdateSleepMode(VirtualView);
        UpdateTheme(VirtualView.SleepModeTheme);
        
        // Started like UpdateSource so the initial cover is requested while the handler
        // connects.
        _ = LoadViaGlide(VirtualView.Source);

        // A tap on either the cancel button or the overlay runs the cancel command.
        // DisconnectHandler removes both subscriptions, so a detached layout holds no reference to
        // this handler.
        _coverLayout.CancelSleepModeButton.Click += CancelSleepModeClick;
        _coverLayout.SleepModeContainer.Click += CancelSleepModeClick;
        
        base.ConnectHandler(platformView);
    }

    protected override void DisconnectHandler(DroidPlaybackCover platformView)
    {
        _coverLayout.CancelSleepModeButton.Click -= CancelSleepModeClick;
        _coverLayout.SleepModeContainer.Click -= CancelSleepModeClick;
        
        base.DisconnectHandler(platformView);
    }

    /// <summary>
    /// Each child is looked up by resource id and styled only if it is found; a missing view is
    /// skipped rather than throwing.
    /// </summary>
    private void UpdateTheme(SleepModeTheme theme)
    {
        _coverLayout.SleepModeContainer.SetBackgroundColor(theme.OverlayColor.ToAndroid());
        _coverLayout.SleepModeContainer.FindViewById<DroidRoundedButton>(Resource.Id.cancelSleepModeButton)
            .SomeNotNull()
            .MatchSome(roundedButton =>
            {
                // Border and fill use the same theme colour, so the button appears as a solid
                // shape.
                roundedButton.BorderColor = theme.BackgroundColor.ToFormsColor();
                roundedButton.BackgroundColor = theme.BackgroundColor.ToFormsColor();
            });
        
        _coverLayout.SleepModeContainer.FindViewById<DonutProgress>(Resource.Id.sleepDonutProgress)
            .SomeNotNull()
            .MatchSome(donutProgress =>
            {
                donutProgress.UnfinishedStrokeColor = theme.BackgroundColor.ToAndroid();
            });
        
        _coverLayout.SleepModeContainer.FindViewById<DroidFastImage>(Resource.Id.clockView)
            .SomeNotNull()
            .MatchSome(clockImage =>
            {
                clockImage.SetColorFilter(theme.ImageColor.ToAndroid());
            });
        
        _coverLayout.SleepModeContainer.FindViewById<TextView>(Resource.Id.sleepWarningText)
            .SomeNotNull()
            .MatchSome(textView =>
            {
                textView.SetTextColor(theme.TextColor.ToAndroid());
            });
    }

    /// <summary>
    /// Nothing happens when no cancel command is bound; otherwise the bound parameter is passed to
    /// Execute.
    /// </summary>
    private void CancelSleepModeClick(object sender, EventArgs e)
    {
        VirtualView.SleepModeCancelCommand.SomeNotNull()
            .MatchSome(cmd => cmd.Execute(VirtualView.SleepModeCancelCommandParameter));
    }

    private void UpdateSleepMode(PlaybackCover playbackCover)
    {
        _coverLayout.SleepModeContainer.Visibility = 
            playbackCover.IsSleepModeActive
                ? ViewStates.Visible
                : ViewStates.Gone;
        
        _coverLayout.DonutProgress.Progress = playbackCover.SleepModeProgress;
        _coverLayout.TimeLeftTextView.Text = playbackCover.SleepModeText;
    }
    
    private async Task LoadViaGlide(ImageSource source)
    {
        try
        {
            // The load is skipped when the context is not an activity, or when the activity is
            // finishing or destroyed; each case is logged at debug level.
            if (Context is Activity activity)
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
            
            RequestManager request = Glide.With(Context);
            var requestOptions = new RequestOptions();

            int sourceDrawable = 0;

            // A file source that names an Android drawable resource is loaded straight into the
            // cover view with immediate priority. This skips the default options and the size
            // override applied below.
            if (source is FileImageSource fileImageSource &&
                fileImageSource.GetResourceDrawable() is var resourceDrawable)
            {
                sourceDrawable = resourceDrawable.ValueOr(0);

                if (sourceDrawable != 0)
                {
                    request
                        .Load(sourceDrawable)
                        .SetPriority(Priority.Immediate)
                        .Into(_coverLayout.CoverView);
                    
                    return;
                }
            }

            // The empty RequestOptions become the defaults for this request manager before the
            // request for each source is built.
            request.ApplyDefaultRequestOptions(requestOptions);

            // Any other source type, including a null source, reaches the discard arm; its
            // exception is caught by the outer handler and logged as a warning.
            Option<RequestBuilder> requestBuilderOption = source switch
            {
                FileImageSource fileSource => HandleFileImageSource(sourceDrawable, request, fileSource),
                UriImageSource uriSource => HandleUriImageSource(uriSource, request),
                StreamImageSource streamSource => await HandleStreamImageSource(streamSource, request, VirtualView),
                _ => throw new ArgumentOutOfRangeException(nameof(source))
            };

            // The layout and the builder are paired so the load runs only when both are present; a
            // None from the stream path ends here without touching the view.
            _coverLayout.SomeNotNull()
                .Merge(requestBuilderOption)
                .MatchSome(optionValue =>
                {
                    var (coverLayout, requestBuilder) = optionValue;

                    // The target size is the layout's cover width in pixels, with a height of 1.5
                    // times that, truncated to int: a width of 401 px gives 601.5, which is
                    // requested as 401 by 601.
                    var playbackCoverPlaceholderImage = ((ILayoutInfo)LayoutInfo.Instance).PlaybackCoverWidthPx;
                    var playbackCoverPlaceholderImageHeight = playbackCoverPlaceholderImage * 1.5;

                    // A failure in Into is logged here rather than propagated, as the outer catch
                    // does for the steps before it.
                    try
                    {
                        requestBuilder
                            .Apply(new RequestOptions()
                                .Override(playbackCoverPlaceholderImage, (int)playbackCoverPlaceholderImageHeight))
                            .Into(coverLayout.CoverView);
                    }
                    catch (Exception exception)
                    {
                        this.LogWarning($"Unexpected exception while loading playback cover: {exception}");
                    }
                });
        }
        catch (Exception exception)
        {
            this.LogWarning($"Unexpected exception while loading playback cover: {exception}");
        }
    }
}
