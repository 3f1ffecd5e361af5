// Stand-in for Mono.Android's Android.Runtime.JNINativeWrapper: wraps a delegate that Java calls into
// .NET; with no Java VM to hand exceptions back to, the delegate is called as it is.
using System;

namespace Android.Runtime
{
	public static class JNINativeWrapper
	{
		public static Delegate CreateDelegate(Delegate dlg) => dlg;
	}
}
