// Stand-in for Mono.Android's Android.Annotation.TargetApiAttribute: marks code written for an API level (a lint hint; nothing checks it).
using System;

namespace Android.Annotation
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class TargetApiAttribute : Attribute
	{
		public int Value { get; set; }
	}
}
