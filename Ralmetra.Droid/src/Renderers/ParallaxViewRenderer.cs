/*
 * Renderer for ParallaxView that turns horizontal flings into FlingDirection calls on the element.
 * Touch and generic motion events are fed to a GestureDetector, whose listener checks the
 * horizontal velocity and calls back into the renderer.
 */
using System;
using Android.Content;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers;

public sealed class ParallaxViewRenderer : VisualElementRenderer<ParallaxView>
{
    private readonly GestureDetector _detector;

    public ParallaxViewRenderer(Context context) : base(context)
    {
        // Lets the renderer choose the order in which its children are drawn.
        ChildrenDrawingOrderEnabled = true;

        var gestureListener = new GestureListener(this);
        _detector = new GestureDetector(gestureListener);
        GenericMotion += ParallaxRenderer_GenericMotion;
        Touch += OnTouch;
    }

    private void OnTouch(object sender, TouchEventArgs e)
    {
        _detector.OnTouchEvent(e.Event);
        // The renderer's own handling runs too, so tap and pan recognizers fire; the touch stays
        // handled, so the detector keeps getting the rest of a fling.
        OnTouchEvent(e.Event);
    }

    private void ParallaxRenderer_GenericMotion(object sender, GenericMotionEventArgs e)
    {
        _detector.OnGenericMotionEvent(e.Event);
    }

    public void OnFling(FlingDirection flingDirection)
    {
        // Does nothing if the renderer has no element.
        Element?.OnFling(flingDirection);
    }

    /// <summary>
    /// Horizontal speed, in pixels per second as GestureDetector reports it, that a fling must
    /// exceed to count.
    /// </summary>
    private const int FlingVelocityXThreshold = 500;
    private class GestureListener : GestureDetector.SimpleOnGestureListener
    {
        private readonly ParallaxViewRenderer _renderer;

        public GestureListener(ParallaxViewRenderer renderer)
        {
            _renderer = renderer;
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            // For example, a velocityX of -800 passes and gives Left, while 300 or exactly 500 is
            // ignored; vertical speed never matters.
            if (Math.Abs(velocityX) > FlingVelocityXThreshold)
            {
                _renderer.OnFling(Math.Sign(velocityX) == 1 ? FlingDirection.Right : FlingDirection.Left);
            }

            return base.OnFling(e1, e2, velocityX, velocityY);
        }
    }
}
