// Stand-in for Mono.Android's Android.Views.ScaleGestureDetector: the span between the fingers of a
// touch of two or more, a pinch begun once it moves past the slop and ended when a finger lifts (Android's order).
using System;
using System.Linq;
using Android.Content;

namespace Android.Views
{
	public partial class ScaleGestureDetector : Java.Lang.Object
	{
		readonly IOnScaleGestureListener _listener;
		readonly int _spanSlop;
		float _initialSpan;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
		{
			_listener = listener;
			_spanSlop = ViewConfiguration.Get(context).ScaledTouchSlop * 2;
		}

		public bool IsInProgress { get; private set; }
		public float CurrentSpan { get; private set; }
		public float PreviousSpan { get; private set; }
		public float ScaleFactor => PreviousSpan > 0 ? CurrentSpan / PreviousSpan : 1f;

		public bool OnTouchEvent(MotionEvent e)
		{
			var action = e.ActionMasked;
			var fingersChanged = action == MotionEventActions.PointerDown || action == MotionEventActions.PointerUp;
			// The fingers that stay down: a lifting finger no longer counts.
			var fingers = Enumerable.Range(0, e.PointerCount)
				.Where(i => !(action == MotionEventActions.PointerUp && i == e.ActionIndex))
				.Select(i => (X: e.GetX(i), Y: e.GetY(i))).ToList();
			var (focusX, focusY) = (fingers.Average(f => f.X), fingers.Average(f => f.Y));
			var span = (float)Math.Sqrt(Math.Pow(2 * fingers.Average(f => Math.Abs(f.X - focusX)), 2) + Math.Pow(2 * fingers.Average(f => Math.Abs(f.Y - focusY)), 2));
			if (IsInProgress && (fingers.Count < 2 || fingersChanged || action == MotionEventActions.Up || action == MotionEventActions.Cancel))
			{
				_listener.OnScaleEnd(this);
				IsInProgress = false;
			}
			if (fingersChanged || action == MotionEventActions.Down)
				_initialSpan = PreviousSpan = CurrentSpan = span;
			if (!IsInProgress && fingers.Count >= 2 && Math.Abs(span - _initialSpan) > _spanSlop)
			{
				PreviousSpan = CurrentSpan = span;
				IsInProgress = _listener.OnScaleBegin(this);
			}
			if (action == MotionEventActions.Move && IsInProgress)
			{
				CurrentSpan = span;
				if (_listener.OnScale(this))
					PreviousSpan = CurrentSpan;
			}
			return true;
		}

		public interface IOnScaleGestureListener : Android.Runtime.IJavaObject
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}
	}
}
