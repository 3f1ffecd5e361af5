// Stand-in for Mono.Android's Java.Lang.Void: the type argument of a task that takes or gives nothing.
namespace Java.Lang
{
	public sealed class Void : Object
	{
		Void() { }
	}
}
