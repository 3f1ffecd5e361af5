// Stand-in for Mono.Android's Java.Lang.ICharSequence: text as Java passes it.
namespace Java.Lang
{
	public partial interface ICharSequence : Android.Runtime.IJavaObject
	{
		int Length();
		char CharAt(int index);
	}
}
