// Stand-in for Mono.Android's Android.Runtime.JNIEnv: with no Java VM, classes are the .NET types
// of the stand-ins (java/io/Foo -> Java.IO.Foo, android/graphics/Bar -> Android.Graphics.Bar),
// methods are found by their Java names (as Java.Lang.Reflect does), objects by their handles;
// calls run the .NET members.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
	public static partial class JNIEnv
	{
		sealed class MethodId : Java.Lang.Object
		{
			internal MethodId(Type type, string name, int parameterCount) { Type = type; Name = name; ParameterCount = parameterCount; }
			internal Type Type { get; }
			internal string Name { get; }
			internal int ParameterCount { get; }
		}

		static readonly ConcurrentDictionary<IntPtr, object> Pinned = new ConcurrentDictionary<IntPtr, object>();

		public static IntPtr FindClass(string classname)
		{
			var dotted = string.Join(".", classname.Replace('$', '+').Split('/').Select(Segment));
			var type = AppDomain.CurrentDomain.GetAssemblies()
				.Select(assembly => assembly.GetType(dotted, false, true))
				.FirstOrDefault(t => t != null);
			if (type == null)
			{
				throw new Java.Lang.ClassNotFoundException(classname);
			}

			return Keep(Java.Lang.Class.FromType(type));
		}

		static string Segment(string segment) => segment == "io" ? "IO" : char.ToUpperInvariant(segment[0]) + segment.Substring(1);

		public static IntPtr GetMethodID(IntPtr jclass, string name, string signature) => Keep(new MethodId(TypeOf(jclass), name, CountParameters(signature)));

		public static IntPtr GetStaticMethodID(IntPtr jclass, string name, string signature) => GetMethodID(jclass, name, signature);

		public static IntPtr CreateInstance(IntPtr jclass, string signature, params JValue[] parameters)
		{
			var type = TypeOf(jclass);
			var constructor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parameters.Length)
				?? throw new Java.Lang.NoSuchMethodError("<init>" + signature);
			var args = constructor.GetParameters().Select((p, i) => Argument(parameters[i], p.ParameterType)).ToArray();
			return Keep((Java.Lang.Object)constructor.Invoke(args));
		}

		public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parameters) => Call(jobject, jmethod, parameters);
		public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parameters) => (bool)Call(jobject, jmethod, parameters);
		public static int CallIntMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parameters) => Convert.ToInt32(Call(jobject, jmethod, parameters));
		public static long CallLongMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parameters) => Convert.ToInt64(Call(jobject, jmethod, parameters));
		public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parameters) => HandleOf(Call(jobject, jmethod, parameters));
		public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parameters) => Call(IntPtr.Zero, jmethod, parameters);
		public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parameters) => HandleOf(Call(IntPtr.Zero, jmethod, parameters));

		public static IntPtr NewGlobalRef(IntPtr jobject)
		{
			var target = Java.Lang.Object.GetObject<Java.Lang.Object>(jobject, JniHandleOwnership.DoNotTransfer);
			return target == null ? IntPtr.Zero : Keep(target);
		}

		public static void DeleteGlobalRef(IntPtr jobject) => Pinned.TryRemove(jobject, out _);
		public static void DeleteLocalRef(IntPtr jobject) => Pinned.TryRemove(jobject, out _);

		public static IntPtr GetObjectClass(IntPtr jobject) => Keep(ObjectOf(jobject).Class);

		public static bool IsInstanceOf(IntPtr jobject, IntPtr jclass) => TypeOf(jclass).IsInstanceOfType(ObjectOf(jobject));

		public static string GetClassNameFromInstance(IntPtr jobject) => ObjectOf(jobject).GetType().FullName;

		public static string GetString(IntPtr value, JniHandleOwnership transfer)
			=> Java.Lang.Object.GetObject<Java.Lang.Object>(value, transfer)?.ToString();

		public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : Keep(new Java.Lang.String(text));

		static object Call(IntPtr jobject, IntPtr jmethod, JValue[] parameters)
		{
			var id = Java.Lang.Object.GetObject<MethodId>(jmethod, JniHandleOwnership.DoNotTransfer)
				?? throw new Java.Lang.NoSuchMethodError("unknown method id");
			var receiver = jobject == IntPtr.Zero ? null : ObjectOf(jobject);
			var method = Java.Lang.Reflect.Method.Find(id.Type, id.Name, id.ParameterCount)
				?? throw new Java.Lang.NoSuchMethodError(id.Name);
			var args = parameters.Select(p => p.Value is IntPtr handle ? (object)Java.Lang.Object.GetObject<Java.Lang.Object>(handle, JniHandleOwnership.DoNotTransfer) : p.Value).ToArray();
			return method.InvokeRaw(receiver, args);
		}

		static object Argument(JValue value, Type target)
			=> value.Value is IntPtr handle
				? Java.Lang.JavaConvert.FromJava(Java.Lang.Object.GetObject<Java.Lang.Object>(handle, JniHandleOwnership.DoNotTransfer), target)
				: Java.Lang.JavaConvert.FromJava(value.Value, target);

		static Java.Lang.Object ObjectOf(IntPtr handle)
			=> Java.Lang.Object.GetObject<Java.Lang.Object>(handle, JniHandleOwnership.DoNotTransfer)
				?? throw new Java.Lang.NullPointerException("no object for handle " + handle);

		static Type TypeOf(IntPtr jclass) => ((Java.Lang.Class)ObjectOf(jclass)).Type;

		static IntPtr HandleOf(object result) => result == null ? IntPtr.Zero : Keep(Java.Lang.JavaConvert.ToJava(result));

		static IntPtr Keep(Java.Lang.Object target)
		{
			Pinned[target.Handle] = target;
			return target.Handle;
		}

		/// <summary>Counts the parameters of a JNI signature such as "(ILjava/lang/String;[B)V".</summary>
		static int CountParameters(string signature)
		{
			var count = 0;
			for (var i = signature.IndexOf('(') + 1; i < signature.Length && signature[i] != ')'; i++)
			{
				while (signature[i] == '[') i++;
				if (signature[i] == 'L') i = signature.IndexOf(';', i);
				count++;
			}

			return count;
		}
	}
}
