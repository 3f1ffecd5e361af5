// Stand-in for Mono.Android's Android.Views.GestureDetector (the older app's members): the double-tap events. A tap
// up within the double-tap timeout of the previous one is a double tap; otherwise, once the timeout passes with no
// second tap, the tap is confirmed as single (on the synchronization context the touch came in on).
using System;
using System.Threading;

namespace Android.Views
{
	public partial class GestureDetector
	{
		const int DoubleTapTimeoutMs = 300;

		MotionEvent _lastTapUp;
		Timer _confirmTimer;

		public event EventHandler<SingleTapConfirmedEventArgs> SingleTapConfirmed;

		public event EventHandler<DoubleTapEventArgs> DoubleTap;

		bool OnTapUp(MotionEvent e)
		{
			var handled = _listener.OnSingleTapUp(e);
			_confirmTimer?.Dispose();
			_confirmTimer = null;
			if (_lastTapUp != null && e.EventTime - _lastTapUp.EventTime <= DoubleTapTimeoutMs)
			{
				_lastTapUp = null;
				var args = new DoubleTapEventArgs(true, e);
				DoubleTap?.Invoke(this, args);
				return DoubleTap != null ? args.Handled : handled;
			}
			_lastTapUp = MotionEvent.Obtain(e);
			var tap = _lastTapUp;
			var context = SynchronizationContext.Current;
			_confirmTimer = new Timer(_ =>
			{
				void Confirm()
				{
					if (_lastTapUp == tap)
						SingleTapConfirmed?.Invoke(this, new SingleTapConfirmedEventArgs(true, tap));
				}
				if (context == null)
					Confirm();
				else
					context.Post(__ => Confirm(), null);
			}, null, DoubleTapTimeoutMs, Timeout.Infinite);
			return handled;
		}

		public class SingleTapConfirmedEventArgs : EventArgs
		{
			public SingleTapConfirmedEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class DoubleTapEventArgs : EventArgs
		{
			public DoubleTapEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}
	}
}
