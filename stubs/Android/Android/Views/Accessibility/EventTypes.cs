// Stand-in for Mono.Android's Android.Views.Accessibility.EventTypes (values as Android's).
using System;

namespace Android.Views.Accessibility
{
	[Flags]
	public enum EventTypes
	{
		ViewClicked = 1,
		ViewLongClicked = 2,
		ViewSelected = 4,
		ViewFocused = 8,
		ViewTextChanged = 16,
		WindowStateChanged = 32,
		Announcement = 16384,
	}
}
