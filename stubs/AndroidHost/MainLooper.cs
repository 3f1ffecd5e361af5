// Stand-in for Android's main thread (Looper) and MAUI's dispatcher on it: one thread runs the
// app's UI work in order; other threads (the terminal's reader, timers, finished tasks) post to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Maui.Dispatching;

namespace AndroidHost
{
	public sealed class MainLooper : IDispatcherProvider, IDispatcher
	{
		private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		private Thread _thread;

		/// <summary>Raised on the main thread after each piece of work (the front end prints the screen if it changed).</summary>
		public event Action Idle;

		/// <summary>Raised when a piece of work throws (Android would end the app; the host reports it and goes on).</summary>
		public event Action<Exception> Failed;

		/// <summary>Makes the calling thread the main thread: MAUI's dispatcher and awaits on it post here.</summary>
		public void Prepare()
		{
			_thread = Thread.CurrentThread;
			DispatcherProvider.SetCurrent(this);
			SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
		}

		public bool IsMainThread => Thread.CurrentThread == _thread;

		public IDispatcher GetForCurrentThread() => this;

		public bool IsDispatchRequired => !IsMainThread;

		public bool Dispatch(Action action)
		{
			if (_queue.IsAddingCompleted)
				return false;
			_queue.Add(action);
			return true;
		}

		public bool DispatchDelayed(TimeSpan delay, Action action)
		{
			Timer timer = null;
			timer = new Timer(_ =>
			{
				timer.Dispose();
				Dispatch(action);
			});
			timer.Change(delay, Timeout.InfiniteTimeSpan);
			return true;
		}

		public IDispatcherTimer CreateTimer() => new LooperTimer(this);

		/// <summary>Runs posted work until Quit.</summary>
		public void Loop()
		{
			foreach (var action in _queue.GetConsumingEnumerable())
				RunOne(action);
		}

		/// <summary>Runs the work posted so far and what it posts in turn, until the queue is empty (for tests).</summary>
		public void RunPending(TimeSpan settle)
		{
			var quietSince = DateTime.UtcNow;
			while (DateTime.UtcNow - quietSince < settle)
			{
				if (_queue.TryTake(out var action, 10))
				{
					RunOne(action);
					quietSince = DateTime.UtcNow;
				}
			}
		}

		public void Quit() => _queue.CompleteAdding();

		private void RunOne(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Failed?.Invoke(e);
			}

			Idle?.Invoke();
		}

		private sealed class LooperContext : SynchronizationContext
		{
			private readonly MainLooper _looper;

			public LooperContext(MainLooper looper) => _looper = looper;

			public override void Post(SendOrPostCallback d, object state) => _looper.Dispatch(() => d(state));

			public override void Send(SendOrPostCallback d, object state)
			{
				if (_looper.IsMainThread)
				{
					d(state);
					return;
				}

				using var done = new ManualResetEventSlim();
				_looper.Dispatch(() =>
				{
					try { d(state); }
					finally { done.Set(); }
				});
				done.Wait();
			}

			public override SynchronizationContext CreateCopy() => this;
		}

		private sealed class LooperTimer : IDispatcherTimer
		{
			private readonly MainLooper _looper;
			private Timer _timer;

			public LooperTimer(MainLooper looper) => _looper = looper;

			public TimeSpan Interval { get; set; }
			public bool IsRepeating { get; set; } = true;
			public bool IsRunning => _timer != null;

			public event EventHandler Tick;

			public void Start()
			{
				Stop();
				_timer = new Timer(_ => _looper.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
			}

			public void Stop()
			{
				_timer?.Dispose();
				_timer = null;
			}

			private void OnTick()
			{
				if (!IsRunning)
					return;
				if (!IsRepeating)
					Stop();
				Tick?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
