// Stand-in for Mono.Android's Android.Widget.Scroller: the position of a scroll from a start to a start plus a
// distance over a duration, by the clock (linearly; Android eases it), for a view to step through while it draws.
using System;
using Android.Content;

namespace Android.Widget
{
	public class Scroller : Java.Lang.Object
	{
		int _startX, _startY, _dx, _dy, _duration;
		long _startTime;

		public Scroller(Context context) { }

		public int CurrX { get; private set; }

		public int CurrY { get; private set; }

		public bool IsFinished { get; private set; } = true;

		public void StartScroll(int startX, int startY, int dx, int dy, int duration)
		{
			_startX = CurrX = startX;
			_startY = CurrY = startY;
			_dx = dx;
			_dy = dy;
			_duration = Math.Max(0, duration);
			_startTime = Android.OS.SystemClock.UptimeMillis();
			IsFinished = false;
		}

		/// <summary>Moves the current position on to where the scroll is now; false once it has finished.</summary>
		public bool ComputeScrollOffset()
		{
			if (IsFinished)
				return false;
			var elapsed = Android.OS.SystemClock.UptimeMillis() - _startTime;
			if (elapsed >= _duration)
			{
				CurrX = _startX + _dx;
				CurrY = _startY + _dy;
				IsFinished = true;
				return true;
			}
			var fraction = (float)elapsed / _duration;
			CurrX = _startX + (int)Math.Round(_dx * fraction);
			CurrY = _startY + (int)Math.Round(_dy * fraction);
			return true;
		}

		public void AbortAnimation()
		{
			CurrX = _startX + _dx;
			CurrY = _startY + _dy;
			IsFinished = true;
		}
	}
}
