// Stand-in for Mono.Android's Android.Content.ActivityFlags: an intent's flags.
using System;

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1,
		GrantWriteUriPermission = 2,
		GrantPersistableUriPermission = 64,
		GrantPrefixUriPermission = 128,
		ReceiverRegisteredOnly = 1073741824,
		NoHistory = 1073741824,
		SingleTop = 536870912,
		NewTask = 268435456,
		MultipleTask = 134217728,
		ClearTop = 67108864,
		ForwardResult = 33554432,
		PreviousIsTop = 16777216,
		ExcludeFromRecents = 8388608,
		BroughtToFront = 4194304,
		ResetTaskIfNeeded = 2097152,
		LaunchedFromHistory = 1048576,
		NoUserAction = 262144,
		ReorderToFront = 131072,
		NoAnimation = 65536,
		ClearTask = 32768,
		TaskOnHome = 16384,
	}
}
