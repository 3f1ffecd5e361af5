using System;
using System.Reactive;
using System.Reactive.Subjects;
using Android.Content;
using Android.Views;
using Microsoft.Maui.Platform;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Controls
{
    /// <summary>
    /// The content view group of a static tappable view: a touch whose finger comes up within
    /// TouchTapMoveThreshold pixels of where it went down is a tap, sent on ClickStream; a finger
    /// that moves on (a scroll through the view) sends nothing.
    /// </summary>
    public class StaticContentViewGroup : ContentViewGroup, View.IOnTouchListener
    {
        private const int TouchTapMoveThreshold = 10;

        private readonly Subject<Unit> _clickStream = new Subject<Unit>();
        private Option<(float X, float Y)> _touchDown;

        public StaticContentViewGroup(Context context) : base(context)
        {
        }

        public IObservable<Unit> ClickStream => _clickStream;

        /// <summary>Makes the view take touches (clickable, with this group as its touch listener).</summary>
        public void Init()
        {
            Clickable = true;
            SetOnTouchListener(this);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                _touchDown = (e.GetX(), e.GetY()).Some();
                return true;
            }

            if (e.Action != MotionEventActions.Up)
            {
                return false;
            }

            var isTap = _touchDown
                .Filter(down => Math.Abs(e.GetX() - down.X) < TouchTapMoveThreshold && Math.Abs(e.GetY() - down.Y) < TouchTapMoveThreshold)
                .HasValue;
            _touchDown = Option.None<(float X, float Y)>();
            if (isTap)
            {
                _clickStream.OnNext(Unit.Default);
            }

            return isTap;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _clickStream.OnCompleted();
            }

            base.Dispose(disposing);
        }
    }
}
