// Stand-in for Mono.Android's Java.Lang.String: a .NET string as a Java object.
namespace Java.Lang
{
	public sealed partial class String : Object, ICharSequence
	{
		readonly string _value;

		public String(string value) { _value = value ?? string.Empty; }

		public int Length() => _value.Length;
		public char CharAt(int index) => _value[index];

		public override bool Equals(object obj) => obj is String other && other._value == _value;
		public override int GetHashCode() => _value.GetHashCode();
		public override string ToString() => _value;
	}
}
