// Stand-in for Mono.Android's Java.Lang.Reflect.Field: a .NET field or property found by its Java name.
using System;
using System.Reflection;

namespace Java.Lang.Reflect
{
	public sealed partial class Field : Java.Lang.Object
	{
		readonly MemberInfo _member;

		Field(MemberInfo member) { _member = member; }

		public bool Accessible { get; set; }

		internal static Field Find(Type type, string javaName)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			var trimmed = javaName.StartsWith("m", StringComparison.Ordinal) && javaName.Length > 1 && char.IsUpper(javaName[1]) ? javaName.Substring(1) : javaName;
			MemberInfo member = (MemberInfo)type.GetField(javaName, flags) ?? (MemberInfo)type.GetProperty(trimmed, flags) ?? type.GetField("_" + char.ToLowerInvariant(trimmed[0]) + trimmed.Substring(1), flags);
			return member == null ? null : new Field(member);
		}

		public Java.Lang.Object Get(Java.Lang.Object receiver)
			=> JavaConvert.ToJava(_member is FieldInfo field ? field.GetValue(receiver) : ((PropertyInfo)_member).GetValue(receiver));

		public void Set(Java.Lang.Object receiver, Java.Lang.Object value)
		{
			if (_member is FieldInfo field)
			{
				field.SetValue(receiver, JavaConvert.FromJava(value, field.FieldType));
			}
			else
			{
				var property = (PropertyInfo)_member;
				property.SetValue(receiver, JavaConvert.FromJava(value, property.PropertyType));
			}
		}
	}
}
