// Stand-in for Mono.Android's Android.Views.InputMethods.HideSoftInputFlags (values as Android's).
using System;

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2,
	}
}
