// Stand-in for Mono.Android's Android.Content.Bind: the flags of Context.BindService.
using System;

namespace Android.Content
{
	[Flags]
	public enum Bind
	{
		None = 0,
		AutoCreate = 1,
	}
}
