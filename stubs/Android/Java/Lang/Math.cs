// Stand-in for Mono.Android's Java.Lang.Math (the Android head names it in an alias only, so no members).
namespace Java.Lang
{
	public sealed partial class Math : Object
	{
	}
}
