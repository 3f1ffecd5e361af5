// Stand-in for Mono.Android's Java.Lang.ICharSequence (minimal, written by droid-ui for TextView's
// formatted text): a run of characters.
namespace Java.Lang
{
	public partial interface ICharSequence : Android.Runtime.IJavaObject
	{
		char CharAt(int index);
		int Length();
	}
}
