// Stand-in for Mono.Android's Android.Views.MotionEvent: a touch's action and position (the host's
// front end makes them with Obtain).
using System;

namespace Android.Views
{
	public sealed partial class MotionEvent : InputEvent
	{
		float _x, _y;

		public MotionEventActions Action { get; private set; }
		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
		public long DownTime { get; private set; }
		public override long EventTime { get; }
		public float RawX { get; private set; }
		public float RawY { get; private set; }
		public int PointerCount => 1;

		public float GetX() => _x;
		public float GetY() => _y;
		public float GetX(int pointerIndex) => _x;
		public float GetY(int pointerIndex) => _y;
		public float GetRawX(int pointerIndex) => RawX;
		public float GetRawY(int pointerIndex) => RawY;

		public void SetLocation(float x, float y)
		{
			_x = x;
			_y = y;
		}

		public void OffsetLocation(float deltaX, float deltaY)
		{
			_x += deltaX;
			_y += deltaY;
		}

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
			new MotionEvent(eventTime) { DownTime = downTime, Action = action, _x = x, _y = y, RawX = x, RawY = y };

		public static MotionEvent Obtain(MotionEvent other) =>
			new MotionEvent(other.EventTime) { DownTime = other.DownTime, Action = other.Action, _x = other._x, _y = other._y, RawX = other.RawX, RawY = other.RawY };

		MotionEvent(long eventTime) { EventTime = eventTime; }
	}
}
