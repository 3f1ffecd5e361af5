// Stand-in for Mono.Android's Java.Lang.Boolean: a boxed bool.
namespace Java.Lang
{
	public sealed partial class Boolean : Object
	{
		readonly bool _value;

		public Boolean(bool value) { _value = value; }

		public bool BooleanValue() => _value;

		public static explicit operator bool(Boolean value) => value._value;

		public override bool Equals(object obj) => obj is Boolean other && other._value.Equals(_value);
		public override int GetHashCode() => _value.GetHashCode();
		public override string ToString() => System.Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
	}
}
