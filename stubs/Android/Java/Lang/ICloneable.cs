// Stand-in for Mono.Android's Java.Lang.ICloneable (java.lang.Cloneable): the marker of classes that Java
// may copy.
using Android.Runtime;

namespace Java.Lang
{
	public partial interface ICloneable : IJavaObject
	{
	}
}
