/*
 * Turns a finished pinch into a single font-size step in the viewer. The span between the fingers
 * when the pinch starts is compared with the span when it ends: closing publishes a decrease,
 * spreading publishes an increase, and equal spans publish nothing.
 */
using System;
using Android.Runtime;
using Android.Views;
using Ralmetra.Events.Viewer;

namespace Ralmetra.Droid.Viewer
{
    public class ViewerOnScaleGestureListener : Java.Lang.Object, ScaleGestureDetector.IOnScaleGestureListener, IDisposable, IJavaObject
    {
        private float _initialScale;

        public bool OnScale(ScaleGestureDetector detector)
        {
            return true;
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            this._initialScale = detector.CurrentSpan;
            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        {
            if (detector.CurrentSpan < this._initialScale)
            {
                ViewerEvents.DecreaseFontSize.Publish();
            }
            else if (detector.CurrentSpan > this._initialScale)
            {
                ViewerEvents.IncreaseFontSize.Publish();
            }
        }
    }
}
