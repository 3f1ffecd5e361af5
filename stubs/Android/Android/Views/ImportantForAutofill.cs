// Stand-in for Mono.Android's Android.Views.ImportantForAutofill (values as Android's).
using System;

namespace Android.Views
{
	[Flags]
	public enum ImportantForAutofill
	{
		Auto = 0,
		Yes = 1,
		No = 2,
		YesExcludeDescendants = 4,
		NoExcludeDescendants = 8,
	}
}
