/*
 * A content view group that, on Android 10 and later, excludes a strip at its left and right edges
 * from system gestures while the window is in sticky immersive mode, so horizontal swipes there
 * reach the app. Each layout recomputes both strips from the current size. The exclusion list is
 * then set to those strips when the decor view's visibility flags include ImmersiveSticky, and to
 * an empty list otherwise. The constructors that take a context reject a null context or attribute
 * set.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Unsafe;
using System;
using System.Collections.Generic;

namespace Ralmetra.Droid.Controls;

public class ViewerContentView : ContentViewGroup
{
    public ViewerContentView(Context context) : base(context)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }
    }

    public ViewerContentView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public ViewerContentView(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        if (attrs == null)
        {
            throw new ArgumentNullException(nameof(attrs));
        }
    }

    public ViewerContentView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        if (attrs == null)
        {
            throw new ArgumentNullException(nameof(attrs));
        }
    }

    public ViewerContentView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context,
        attrs, defStyleAttr, defStyleRes)
    {
        if (context == null)
        {
            throw new ArgumentNullException(nameof(context));
        }

        if (attrs == null)
        {
            throw new ArgumentNullException(nameof(attrs));
        }
    }

    // It's needed to define the window's exclusion rects to the left and right for the horizontal swipes.
    protected override void OnLayout(bool changed, int l, int t, int r, int b)
    {
        base.OnLayout(changed, l, t, r, b);
        // Update exclusion rects after layout
        UpdateGestureExclusion();
    }

    private void UpdateGestureExclusion()
    {
        // SystemGestureExclusionRects exists only from API 29 (Q), so older versions skip
        // exclusion entirely.
        if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
        {
            return;
        }

        // The rects are rebuilt on each layout so they follow the current size.
        FillExclusionRects();

        Platform.CurrentActivity.SomeNotNull()
            .FlatMap(activity => activity.Window.SomeNotNull())
            .MatchSome(window =>
            {
                // The rects apply only while immersive sticky mode is on; otherwise the empty list
                // clears any exclusions set by an earlier layout. ValueOrFailure cannot fail here
                // because FillExclusionRects has just assigned Some.
                SystemGestureExclusionRects = window.DecorView.SystemUiVisibility.HasFlag((StatusBarVisibility)SystemUiFlags.ImmersiveSticky) ? _exclusionRects.ValueOrFailure() : EmptyRectsList;
            });
    }

    private void FillExclusionRects()
    {
        // If DpToPixels yields 32, a 1080 px wide view gets strips from x 0 to 32 and from 1048 to
        // 1080, each spanning the full height.
        int pixelWidth = Platform.CurrentActivity.DpToPixels(ExclusionWidthDp);

        Rect leftRect = new Rect(0, 0, pixelWidth, Height);
        Rect rightRect = new Rect(Width - pixelWidth, 0, Width, Height);

        List<Rect> rects = new List<Rect>(2) { leftRect, rightRect };

        _exclusionRects = rects.Some();
    }

    private const int ExclusionWidthDp = 16;

    private Option<List<Rect>> _exclusionRects;
    private static readonly List<Rect> EmptyRectsList = new List<Rect>(0);
}
