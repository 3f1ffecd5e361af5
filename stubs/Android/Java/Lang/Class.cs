// Stand-in for Mono.Android's Java.Lang.Class: the class of a bound object is its .NET type;
// reflection over it finds the .NET members by the Java names (getFoo -> GetFoo or Foo).
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
	public sealed partial class Class : Object
	{
		static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Class> ByType = new System.Collections.Concurrent.ConcurrentDictionary<Type, Class>();

		Class(Type type)
		{
			Type = type;
		}

		internal Type Type { get; }

		public string Name => Type.FullName;
		public string SimpleName => Type.Name;
		public string CanonicalName => Type.FullName;

		public static Class FromType(Type type) => ByType.GetOrAdd(type, t => new Class(t));

		public static Class ForName(string className)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies()
				.Select(assembly => assembly.GetType(className, false))
				.FirstOrDefault(t => t != null);
			return type == null ? throw new ClassNotFoundException(className) : FromType(type);
		}

		public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => Reflect.Method.Find(Type, name, parameterTypes.Length)
			?? throw new NoSuchMethodException(name);

		public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) => GetMethod(name, parameterTypes);

		public Reflect.Field GetDeclaredField(string name) => Reflect.Field.Find(Type, name) ?? throw new NoSuchFieldException(name);

		public Reflect.Constructor GetConstructor(params Class[] parameterTypes)
		{
			var constructor = Type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.FirstOrDefault(c => c.GetParameters().Length == parameterTypes.Length);
			return constructor == null ? throw new NoSuchMethodException("<init>") : new Reflect.Constructor(constructor);
		}

		public override string ToString() => "class " + Name;
	}
}
