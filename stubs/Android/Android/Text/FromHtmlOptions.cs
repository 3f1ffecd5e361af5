// Stand-in for Mono.Android's Android.Text.FromHtmlOptions (values as Android's).
using System;

namespace Android.Text
{
	[Flags]
	public enum FromHtmlOptions
	{
		ModeLegacy = 0,
		OptionUseCssColors = 256,
		ModeCompact = 63,
	}
}
