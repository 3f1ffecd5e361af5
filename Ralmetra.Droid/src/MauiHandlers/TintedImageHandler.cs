/*
 * Adds tint support to the image handler by hooking the shared image mapper. Changes to TintColor,
 * IsTintEnabled or Source run a single method that either clears the image's colour filter or sets
 * a SrcIn filter in the tint colour.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;

namespace Ralmetra.Droid.MauiHandlers;

public class TintedImageHandler : ImageHandler
{
    public TintedImageHandler()
    {
        Mapper.AppendToMapping(nameof(TintedImage.TintColor), UpdateTintColor);
        Mapper.AppendToMapping(nameof(TintedImage.IsTintEnabled), UpdateTintColor);
        // Prepended, so it runs before the existing Source mapping instead of after it.
        Mapper.PrependToMapping(nameof(TintedImage.Source), UpdateTintColor);
    }

    private static void UpdateTintColor(IImageHandler handler, IImage image)
    {
        // The mapping is added to the mapper that other image handlers also use, so calls from any
        // handler that is not a TintedImageHandler are ignored.
        if(handler is not TintedImageHandler tintedImageHandler)
            return;
        
        tintedImageHandler.NativeControl()
            .MatchSome(nativeControl =>
            {
                if (image is not TintedImage tintedImage)
                    return;
                
                // A missing or transparent tint counts as no tint and removes the filter rather
                // than making the image invisible.
                if (!tintedImage.IsTintEnabled || tintedImage.TintColor == null || tintedImage.TintColor.Equals(Microsoft.Maui.Graphics.Colors.Transparent))
                {
                    // Clears the filter only if one is set.
                    if (nativeControl.ColorFilter.SomeNotNull().HasValue)
                        nativeControl.ClearColorFilter();
                }
                else
                {
                    // SrcIn paints the tint colour over the image's non-transparent pixels,
                    // keeping its shape but replacing its colours.
                    nativeControl.SetColorFilter(
                        new PorterDuffColorFilter(tintedImage.TintColor.ToPlatform(),
                            PorterDuff.Mode.SrcIn ?? throw new InvalidOperationException("PorterDuff.Mode.SrcIn should not be null at runtime.")));
                }
            });
    }
}
