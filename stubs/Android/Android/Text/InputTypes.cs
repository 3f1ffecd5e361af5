// Stand-in for Mono.Android's Android.Text.InputTypes (values as Android's).
using System;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		TextVariationEmailAddress = 32,
		TextVariationPassword = 128,
		TextFlagNoSuggestions = 524288,
		TextFlagMultiLine = 131072,
		TextFlagCapSentences = 16384,
	}
}
