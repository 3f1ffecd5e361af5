/*
 * Turns horizontal swipes on a ParallaxView's Android layout into fling notifications.
 * ConnectHandler feeds the layout's touch and generic-motion events into a GestureDetector. The
 * detector's listener reports a fling to the ParallaxView only when the horizontal speed passes a
 * threshold. DisconnectHandler removes both subscriptions before the base teardown.
 */
using System;
using Android.Views;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Optional;
using AView = Android.Views.View;

namespace Ralmetra.Droid.MauiHandlers
{
    public sealed class ParallaxViewHandler : LayoutHandler
    {
        /// <summary>
        /// Compared against the absolute horizontal velocity that the detector reports, in pixels
        /// per second; a speed of exactly 500 does not count as a fling.
        /// </summary>
        private const int FlingVelocityXThreshold = 500;

        private readonly GestureDetector _detector;

        /// <summary>
        /// Both constructors build the listener around this handler, so a detector exists before
        /// ConnectHandler wires events to it.
        /// </summary>
        public ParallaxViewHandler()
        {
            var listener = new GestureListener(this);
            _detector = new GestureDetector(listener);
        }

        public ParallaxViewHandler(IPropertyMapper? mapper = null, CommandMapper? commandMapper = null)
            : base(mapper, commandMapper)
        {
            var listener = new GestureListener(this);
            _detector = new GestureDetector(listener);
        }

        protected override void ConnectHandler(LayoutViewGroup platformView)
        {
            base.ConnectHandler(platformView);
            platformView.GenericMotion += PlatformViewOnGenericMotion;
            platformView.Touch += OnTouch;
        }

        protected override void DisconnectHandler(LayoutViewGroup platformView)
        {
            platformView.GenericMotion -= PlatformViewOnGenericMotion;
            platformView.Touch -= OnTouch;
            base.DisconnectHandler(platformView);
        }

        private void OnTouch(object sender, AView.TouchEventArgs e)
        {
            e.Event.SomeNotNull()
                .MatchSome(ev => { _detector.OnTouchEvent(ev); });
        }

        private void PlatformViewOnGenericMotion(object sender, AView.GenericMotionEventArgs e)
        {
            e.Event.SomeNotNull()
                .MatchSome(ev => { _detector.OnGenericMotionEvent(ev); });
        }

        /// <summary>
        /// Casts VirtualView to ParallaxView, so this handler must be attached to a ParallaxView.
        /// </summary>
        private void OnFling(FlingDirection flingDirection)
        {
            ((ParallaxView)VirtualView).OnFling(flingDirection);
        }

        private class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            private readonly ParallaxViewHandler _handler;

            public GestureListener(ParallaxViewHandler handler)
            {
                _handler = handler;
            }

            public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                if (Math.Abs(velocityX) > FlingVelocityXThreshold)
                {
                    // Positive velocity maps to Right and negative to Left: a velocityX of -800
                    // has magnitude 800, which is above 500, and sign -1, so it gives Left.
                    _handler.OnFling(Math.Sign(velocityX) == 1 ? FlingDirection.Right : FlingDirection.Left);
                }

                return base.OnFling(e1, e2, velocityX, velocityY);
            }
        }
    }
}
