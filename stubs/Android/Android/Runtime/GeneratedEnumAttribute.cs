// Stand-in for Mono.Android's Android.Runtime.GeneratedEnumAttribute: marks a bound int as an enum.
using System;

namespace Android.Runtime
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}
}
