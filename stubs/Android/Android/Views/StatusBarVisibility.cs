// Stand-in for Mono.Android's Android.Views.StatusBarVisibility (values as Android's).
using System;

namespace Android.Views
{
	[Flags]
	public enum StatusBarVisibility
	{
		Visible = 0,
		Hidden = 1,
	}
}
