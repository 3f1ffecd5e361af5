// Stand-in for Mono.Android's Android.Views.InputMethods.ShowFlags (values as Android's).
using System;

namespace Android.Views.InputMethods
{
	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2,
	}
}
