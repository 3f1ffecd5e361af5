// Stand-in for Mono.Android's Android.Views.GestureDetector: turns a one-finger touch sequence into
// tap, long-press, scroll and fling calls on its listener (times from the events, no timers).
using System;
using Android.Content;

namespace Android.Views
{
	public partial class GestureDetector : Java.Lang.Object
	{
		const int TouchSlop = 8;
		const int LongPressTimeoutMs = 500;
		const int MinFlingVelocity = 50;

		readonly IOnGestureListener _listener;
		MotionEvent _down;
		MotionEvent _last;
		bool _scrolling;

		public GestureDetector(IOnGestureListener listener) { _listener = listener; }
		public GestureDetector(Context context, IOnGestureListener listener) : this(listener) { }

		public bool OnTouchEvent(MotionEvent e)
		{
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					_down = MotionEvent.Obtain(e);
					_last = _down;
					_scrolling = false;
					return _listener.OnDown(e);
				case MotionEventActions.Move:
					if (_down == null)
						return false;
					var dx = _last.GetX() - e.GetX();
					var dy = _last.GetY() - e.GetY();
					if (!_scrolling && Math.Abs(e.GetX() - _down.GetX()) < TouchSlop && Math.Abs(e.GetY() - _down.GetY()) < TouchSlop)
						return false;
					_scrolling = true;
					var handled = _listener.OnScroll(_down, e, dx, dy);
					_last = MotionEvent.Obtain(e);
					return handled;
				case MotionEventActions.Up:
					if (_down == null)
						return false;
					var down = _down;
					_down = null;
					if (!_scrolling)
					{
						if (e.EventTime - down.EventTime >= LongPressTimeoutMs)
						{
							_listener.OnLongPress(down);
							return true;
						}
						return OnTapUp(e);
					}
					var seconds = Math.Max(1, e.EventTime - _last.EventTime) / 1000f;
					var velocityX = (e.GetX() - _last.GetX()) / seconds;
					var velocityY = (e.GetY() - _last.GetY()) / seconds;
					if (Math.Abs(velocityX) > MinFlingVelocity || Math.Abs(velocityY) > MinFlingVelocity)
						return _listener.OnFling(down, e, velocityX, velocityY);
					return false;
				case MotionEventActions.Cancel:
					_down = null;
					return false;
			}
			return false;
		}

		public bool OnGenericMotionEvent(MotionEvent ev) => false;

		public interface IOnGestureListener : Android.Runtime.IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public SimpleOnGestureListener() { }
			protected SimpleOnGestureListener(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual void OnShowPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
		}
	}
}
