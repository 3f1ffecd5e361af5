// Part of the Mono.Android stand-in for Android.Content.Context: binding to a
// service (the host stand-in creates it if asked, calls its OnBind and hands the binder to the
// connection on the main thread), and the context's application info (its package, data folder and user id).
using System;

namespace Android.Content
{
	public abstract partial class Context
	{
		/// <summary>Called for every BindService and UnbindService; the host stand-in acts on them (false: no such service).</summary>
		internal static event Func<Context, Intent, IServiceConnection, Bind, bool> ServiceBindRequested;
		internal static event Action<Context, IServiceConnection> ServiceUnbindRequested;

		public virtual Android.Content.PM.ApplicationInfo ApplicationInfo
			=> new Android.Content.PM.ApplicationInfo { PackageName = PackageName, DataDir = DataDir.AbsolutePath, Uid = Android.OS.Process.MyUid() };

		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
			=> ServiceBindRequested?.Invoke(this, service, conn, flags) ?? false;

		public virtual void UnbindService(IServiceConnection conn) => ServiceUnbindRequested?.Invoke(this, conn);
	}
}
