// Stand-in for Mono.Android's Android.Runtime.AndroidEnvironment: unhandled exceptions of the app
// are raised to UnhandledExceptionRaiser (the host stand-in raises them) before the process ends.
using System;

namespace Android.Runtime
{
	public static partial class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Hands an unhandled exception to the handlers; true when one of them marked it handled.</summary>
		internal static bool RaiseUnhandled(System.Exception exception)
		{
			var args = new RaiseThrowableEventArgs(exception);
			UnhandledExceptionRaiser?.Invoke(null, args);
			return args.Handled;
		}
	}
}
