// Stand-in for Mono.Android's Java.Lang.Boolean (minimal, written by droid-ui for the cookie
// manager's callback): a boxed boolean.
namespace Java.Lang
{
	public sealed partial class Boolean : Object
	{
		public Boolean(bool value) { Value = value; }

		public bool Value { get; }

		public bool BooleanValue() => Value;

		public override string ToString() => Value ? "true" : "false";
	}
}
