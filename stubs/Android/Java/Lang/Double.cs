// Stand-in for Mono.Android's Java.Lang.Double: a boxed double.
namespace Java.Lang
{
	public sealed partial class Double : Object
	{
		readonly double _value;

		public Double(double value) { _value = value; }

		public double DoubleValue() => _value;

		public static explicit operator double(Double value) => value._value;

		public override bool Equals(object obj) => obj is Double other && other._value.Equals(_value);
		public override int GetHashCode() => _value.GetHashCode();
		public override string ToString() => System.Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
	}
}
