// Stand-in for Mono.Android's Android.Content.ContextWrapper: a context that keeps its base context
// (the host stand-in gives each Application, Activity and Service one), as Android's do.
using System;

namespace Android.Content
{
	public partial class ContextWrapper : Context
	{
		public ContextWrapper() { }
		public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
		protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public Context BaseContext { get; private set; }

		protected virtual void AttachBaseContext(Context @base)
		{
			BaseContext = @base;
		}
	}
}
