// Stand-in for Mono.Android's Android.Views.MotionEvent: a touch's action and the positions of its
// fingers (the host's front end makes them with Obtain).
using System;

namespace Android.Views
{
	public sealed partial class MotionEvent : InputEvent
	{
		float _x, _y;
		(float X, float Y)[] _otherFingers = Array.Empty<(float, float)>();

		public MotionEventActions Action { get; private set; }
		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
		public long DownTime { get; private set; }
		public override long EventTime { get; }
		public float RawX { get; private set; }
		public float RawY { get; private set; }
		public int PointerCount => 1 + _otherFingers.Length;
		/// <summary>The finger that a PointerDown or PointerUp is about (the index in the action's second byte).</summary>
		public int ActionIndex => ((int)Action >> 8) & 0xff;

		public float GetX() => _x;
		public float GetY() => _y;
		public float GetX(int pointerIndex) => pointerIndex == 0 ? _x : _otherFingers[pointerIndex - 1].X;
		public float GetY(int pointerIndex) => pointerIndex == 0 ? _y : _otherFingers[pointerIndex - 1].Y;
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
			new MotionEvent(other.EventTime) { DownTime = other.DownTime, Action = other.Action, _x = other._x, _y = other._y, RawX = other.RawX, RawY = other.RawY, _otherFingers = other._otherFingers };

		/// <summary>A touch of two or more fingers, as the host's input reports it.</summary>
		internal static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, (float X, float Y) first, params (float X, float Y)[] otherFingers)
		{
			var e = Obtain(downTime, eventTime, action, first.X, first.Y, 0);
			e._otherFingers = otherFingers;
			return e;
		}

		MotionEvent(long eventTime) { EventTime = eventTime; }
	}
}
