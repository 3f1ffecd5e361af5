// Stand-in for Mono.Android's Java.Lang.Float: a boxed float.
namespace Java.Lang
{
	public sealed partial class Float : Object
	{
		readonly float _value;

		public Float(float value) { _value = value; }

		public float FloatValue() => _value;

		public static explicit operator float(Float value) => value._value;

		public override bool Equals(object obj) => obj is Float other && other._value.Equals(_value);
		public override int GetHashCode() => _value.GetHashCode();
		public override string ToString() => System.Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
	}
}
