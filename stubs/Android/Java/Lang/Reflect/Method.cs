// Stand-in for Mono.Android's Java.Lang.Reflect.Method: a .NET method (or property getter/setter)
// found by its Java name.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang.Reflect
{
	public sealed partial class Method : Java.Lang.Object
	{
		readonly MethodInfo _method;

		Method(MethodInfo method) { _method = method; }

		public string Name => _method.Name;

		internal static Method Find(Type type, string javaName, int parameterCount)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			var pascal = char.ToUpperInvariant(javaName[0]) + javaName.Substring(1);
			var method = type.GetMethods(flags).FirstOrDefault(m => (m.Name == pascal || m.Name == javaName) && m.GetParameters().Length == parameterCount);
			if (method == null)
			{
				// getX/isX/setX name a property X in the binding
				foreach (var prefix in new[] { "get", "is", "set" })
				{
					if (javaName.StartsWith(prefix, StringComparison.Ordinal) && javaName.Length > prefix.Length)
					{
						var property = type.GetProperty(javaName.Substring(prefix.Length), flags)
							?? type.GetProperty(javaName.Substring(prefix == "is" ? 0 : prefix.Length) is var n && n.Length > 0 ? char.ToUpperInvariant(n[0]) + n.Substring(1) : n, flags);
						method = prefix == "set" ? property?.GetSetMethod(true) : property?.GetGetMethod(true);
						if (method != null)
						{
							break;
						}
					}
				}
			}

			return method == null ? null : new Method(method);
		}

		public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
			=> JavaConvert.ToJava(InvokeRaw(receiver, args?.Cast<object>().ToArray() ?? Array.Empty<object>()));

		internal object InvokeRaw(object receiver, object[] args)
		{
			var parameters = _method.GetParameters();
			var converted = parameters.Select((p, i) => JavaConvert.FromJava(i < args.Length ? args[i] : null, p.ParameterType)).ToArray();
			return _method.Invoke(_method.IsStatic ? null : receiver, converted);
		}
	}
}
