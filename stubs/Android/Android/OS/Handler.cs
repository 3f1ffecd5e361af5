// Stand-in for Mono.Android's Android.OS.Handler: hands messages to HandleMessage on the thread's loop that made
// it (the synchronization context current at construction; with none, at once on the sending thread).
using System.Threading;

namespace Android.OS
{
	public partial class Handler : Java.Lang.Object
	{
		readonly SynchronizationContext _context;

		public Handler()
		{
			_context = SynchronizationContext.Current;
		}

		public virtual void HandleMessage(Message msg) { }

		public bool SendMessage(Message msg)
		{
			msg.Target = this;
			if (_context == null)
				DispatchMessage(msg);
			else
				_context.Post(_ => DispatchMessage(msg), null);
			return true;
		}
	}
}
