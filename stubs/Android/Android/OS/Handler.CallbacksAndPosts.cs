// Stand-in for Mono.Android's Android.OS.Handler (the older app's members): a callback that may take a message
// before HandleMessage does, runnables posted at once or after a delay (on the handler's synchronization context,
// or a timer thread without one), empty and obtained messages, and removal of what is still pending.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public partial class Handler
	{
		readonly ICallback _callback;
		readonly List<Timer> _pending = new List<Timer>();
		readonly Dictionary<Timer, Action> _pendingActions = new Dictionary<Timer, Action>();

		public Handler(ICallback callback) : this()
		{
			_callback = callback;
		}

		public interface ICallback
		{
			bool HandleMessage(Message msg);
		}

		/// <summary>As Android's: the callback first; HandleMessage only when the callback did not take it.</summary>
		public void DispatchMessage(Message msg)
		{
			if (_callback != null && _callback.HandleMessage(msg))
				return;
			HandleMessage(msg);
		}

		public Message ObtainMessage() => new Message { Target = this };

		public Message ObtainMessage(int what) => new Message { Target = this, What = what };

		public bool SendEmptyMessage(int what) => SendMessage(ObtainMessage(what));

		public bool Post(Action action) => PostDelayed(action, 0);

		public bool PostDelayed(Action action, long delayMillis)
		{
			void Run()
			{
				if (_context == null)
					action();
				else
					_context.Post(_ => action(), null);
			}

			if (delayMillis <= 0)
			{
				Run();
				return true;
			}
			Timer timer = null;
			timer = new Timer(_ =>
			{
				lock (_pending)
				{
					if (!_pending.Remove(timer))
						return;
					_pendingActions.Remove(timer);
				}
				timer.Dispose();
				Run();
			});
			lock (_pending)
			{
				_pending.Add(timer);
				_pendingActions[timer] = action;
			}
			timer.Change(delayMillis, Timeout.Infinite);
			return true;
		}

		/// <summary>Drops the runnables still waiting for their delay (the token is not told apart: all go, as with null).</summary>
		public void RemoveCallbacksAndMessages(Java.Lang.Object token)
		{
			lock (_pending)
			{
				foreach (var timer in _pending)
					timer.Dispose();
				_pending.Clear();
				_pendingActions.Clear();
			}
		}

		/// <summary>Drops the posts of this runnable still waiting for their delay.</summary>
		public void RemoveCallbacks(Action action)
		{
			lock (_pending)
			{
				foreach (var timer in _pending.FindAll(t => _pendingActions[t] == action))
				{
					timer.Dispose();
					_pending.Remove(timer);
					_pendingActions.Remove(timer);
				}
			}
		}
	}
}
