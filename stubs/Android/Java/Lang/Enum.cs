// Stand-in for Mono.Android's Java.Lang.Enum: the base of the bound Java enum classes.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public abstract partial class Enum : Object
	{
		protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
