// Part of the Mono.Android stand-in (no counterpart in the binding's public surface): converts
// between .NET values and the boxed Java values (Java.Lang.Boolean, Integer...) reflection and
// JNI calls carry.
using System;

namespace Java.Lang
{
	internal static class JavaConvert
	{
		internal static Object ToJava(object value)
		{
			switch (value)
			{
				case null: return null;
				case Object o: return o;
				case bool b: return new Boolean(b);
				case int i: return new Integer(i);
				case long l: return new Long(l);
				case float f: return new Float(f);
				case double d: return new Double(d);
				case string s: return new String(s);
				default: return new Boxed(value);
			}
		}

		internal static object FromJava(object value, Type target)
		{
			switch (value)
			{
				case null: return target.IsValueType ? Activator.CreateInstance(target) : null;
				case Boolean b: value = b.BooleanValue(); break;
				case Integer i: value = i.IntValue(); break;
				case Long l: value = l.LongValue(); break;
				case Float f: value = f.FloatValue(); break;
				case Double d: value = d.DoubleValue(); break;
				case String s: value = s.ToString(); break;
				case Boxed boxed: value = boxed.Value; break;
			}

			if (target.IsInstanceOfType(value))
			{
				return value;
			}

			return target.IsEnum ? System.Enum.ToObject(target, value) : Convert.ChangeType(value, target);
		}

		internal sealed class Boxed : Object
		{
			internal Boxed(object value) { Value = value; }
			internal object Value { get; }
			public override string ToString() => Value?.ToString();
		}
	}
}
