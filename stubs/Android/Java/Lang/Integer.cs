// Stand-in for Mono.Android's Java.Lang.Integer: a boxed int.
namespace Java.Lang
{
	public sealed partial class Integer : Object
	{
		readonly int _value;

		public Integer(int value) { _value = value; }

		public int IntValue() => _value;

		/// <summary>The class of the primitive int, for reflection lookups.</summary>
		public static Class Type => Class.FromType(typeof(int));

		public static explicit operator int(Integer value) => value._value;

		public override bool Equals(object obj) => obj is Integer other && other._value.Equals(_value);
		public override int GetHashCode() => _value.GetHashCode();
		public override string ToString() => System.Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
	}
}
