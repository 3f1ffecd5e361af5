// Stand-in for Mono.Android's Java.Lang.Long: a boxed long.
namespace Java.Lang
{
	public sealed partial class Long : Object
	{
		readonly long _value;

		public Long(long value) { _value = value; }

		public long LongValue() => _value;

		public static explicit operator long(Long value) => value._value;

		public override bool Equals(object obj) => obj is Long other && other._value.Equals(_value);
		public override int GetHashCode() => _value.GetHashCode();
		public override string ToString() => System.Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
	}
}
