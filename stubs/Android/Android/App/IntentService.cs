// Stand-in for Mono.Android's Android.App.IntentService: each start command's intent is handled in turn by
// OnHandleIntent on the service's one worker thread; when the queue is empty the service stops itself.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
	public abstract class IntentService : Service
	{
		readonly Queue<Intent> _queue = new Queue<Intent>();
		bool _working;

		protected IntentService() { }
		protected IntentService(string name) { }
		protected IntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		protected abstract void OnHandleIntent(Intent intent);

		/// <summary>Started services only: none binds.</summary>
		public override Android.OS.IBinder OnBind(Intent intent) => null;

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (_queue)
			{
				_queue.Enqueue(intent);
				if (_working)
					return StartCommandResult.NotSticky;
				_working = true;
			}
			Task.Run(Work);
			return StartCommandResult.NotSticky;
		}

		void Work()
		{
			while (true)
			{
				Intent next;
				lock (_queue)
				{
					if (_queue.Count == 0)
					{
						_working = false;
						break;
					}
					next = _queue.Dequeue();
				}
				OnHandleIntent(next);
			}
			StopSelf();
		}
	}
}
