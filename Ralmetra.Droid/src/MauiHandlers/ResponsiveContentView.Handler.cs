/*
 * Android content-view handler that clears its native children when the content changes and adds
 * the new content later, through the view's message queue, rather than at once. The update needs
 * the platform view, the MAUI context and the virtual view to be set, and throws otherwise.
 */
using System;
using Android.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Java.Lang;
using Exception = System.Exception;

namespace Ralmetra.Droid.MauiHandlers;

public class ResponsiveContentViewHandler : ContentViewHandler
{
    /// <summary>
    /// Built on ViewMapper, with only Content sent to UpdateContent below.
    /// </summary>
    private static readonly IPropertyMapper<ContentView, ResponsiveContentViewHandler> PropertyMapper = new PropertyMapper<ContentView, ResponsiveContentViewHandler>(ViewMapper)
    {
        [nameof(ContentView.Content)] = UpdateContent
    };

    public ResponsiveContentViewHandler() : base(PropertyMapper)
    {
    }

    private static void UpdateContent(ResponsiveContentViewHandler handler, ContentView contentView)
    {
        if (handler.PlatformView is null)
            throw new InvalidOperationException("PlatformView should have been set by base class.");

        if (handler.MauiContext is null)
            throw new InvalidOperationException("MauiContext should have been set by base class.");

        if (handler.VirtualView is null)
            throw new InvalidOperationException("VirtualView should have been set by base class.");

        // Old children are removed at once, so the container stays empty until the posted action
        // runs.
        handler.PlatformView.RemoveAllViews();

        IView? newContent = handler.VirtualView.PresentedContent;

        if (newContent != null)
        {
            // If the content changes again before the post runs, only the view that is still
            // the presented content is added, replacing anything already in the container.
            handler.PlatformView.Post(new Runnable(() =>
            {
                if (!object.ReferenceEquals(handler.VirtualView?.PresentedContent, newContent))
                    return;

                handler.PlatformView.RemoveAllViews();
                handler.PlatformView.AddView(newContent.ToPlatform(handler.MauiContext));
            }));
        }
    }
}
