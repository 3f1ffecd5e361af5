// Stand-in for Mono.Android's Java.Lang.Runnable: a runnable made from a .NET action.
using System;

namespace Java.Lang
{
	public sealed class Runnable : Java.Lang.Object, IRunnable
	{
		readonly Action _handler;

		public Runnable(Action handler)
		{
			_handler = handler ?? throw new ArgumentNullException(nameof(handler));
		}

		public void Run() => _handler();
	}
}
