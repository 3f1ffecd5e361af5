// Stand-in for Mono.Android's Android.Runtime.JNIEnv (continued): the calls that Java.Interop's peer
// members make for the generated bindings ("name.(signature)" members, JniArgumentValue arguments).
using System;
using Java.Interop;

namespace Android.Runtime
{
	public static partial class JNIEnv
	{
		/// <summary>
		/// The class of a binding's Java name. A binding's own managed type is no Java class: where no other
		/// stand-in has that name, the Java library is missing and the class is not found.
		/// </summary>
		internal static IntPtr FindPeerClass(string classname, Type managedPeerType)
		{
			var jclass = FindClass(classname);
			if (TypeOf(jclass) == managedPeerType)
			{
				throw new Java.Lang.ClassNotFoundException(classname);
			}

			return jclass;
		}

		internal static unsafe object CallEncodedMember(IntPtr jclass, string encodedMember, IntPtr jobject, JniArgumentValue* parameters)
		{
			var dot = encodedMember.IndexOf('.');
			var signature = encodedMember.Substring(dot + 1);
			return Call(jobject, GetMethodID(jclass, encodedMember.Substring(0, dot), signature), Arguments(signature, parameters));
		}

		internal static unsafe IntPtr CreateEncodedInstance(IntPtr jclass, string signature, JniArgumentValue* parameters)
			=> CreateInstance(jclass, signature, Arguments(signature, parameters));

		internal static IntPtr HandleOfResult(object result) => HandleOf(result);

		internal static IntPtr GetStaticFieldHandle(IntPtr jclass, string name)
		{
			var field = Java.Lang.Reflect.Field.Find(TypeOf(jclass), name) ?? throw new Java.Lang.NoSuchFieldException(name);
			return HandleOf(field.Get(null));
		}

		/// <summary>
		/// Starts a Java object of the class. A "mono/..." class is the callable wrapper of a managed class, and
		/// here the managed object is its own Java object: there is nothing to start, and its constructor takes a
		/// handle of its own.
		/// </summary>
		public static IntPtr StartCreateInstance(string jniClassName, string signature, params JValue[] parameters)
			=> jniClassName.StartsWith("mono/", StringComparison.Ordinal) ? IntPtr.Zero : CreateInstance(FindClass(jniClassName), signature, parameters);

		/// <summary>The object was wholly made by its constructor: nothing is left to run.</summary>
		public static void FinishCreateInstance(IntPtr jobject, string signature, params JValue[] parameters) { }

		public static IntPtr ToLocalJniHandle(IJavaObject value) => value == null ? IntPtr.Zero : Keep((Java.Lang.Object)value);

		/// <summary>A Java array holding a copy of the array's items.</summary>
		public static IntPtr NewArray<T>(T[] array) => array == null ? IntPtr.Zero : HandleOf(array.Clone());

		/// <summary>The Java array's items as a .NET array of the element type.</summary>
		public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type)
		{
			if (!(Java.Lang.JavaConvert.FromJava(Java.Lang.Object.GetObject<Java.Lang.Object>(array_ptr, transfer), typeof(object)) is Array items))
			{
				return null;
			}

			var result = Array.CreateInstance(element_type, items.Length);
			for (var i = 0; i < items.Length; i++)
			{
				result.SetValue(Java.Lang.JavaConvert.FromJava(items.GetValue(i), element_type), i);
			}

			return result;
		}

		/// <summary>Copies the Java array's items into the .NET array.</summary>
		public static void CopyArray(IntPtr src, Array dest)
		{
			var items = GetArray(src, JniHandleOwnership.DoNotTransfer, dest.GetType().GetElementType());
			Array.Copy(items, dest, Math.Min(items.Length, dest.Length));
		}

		/// <summary>Copies the .NET array's items into the Java array.</summary>
		public static void CopyArray(Array src, IntPtr dest)
		{
			var items = (Array)Java.Lang.JavaConvert.FromJava(ObjectOf(dest), typeof(object));
			Array.Copy(src, items, Math.Min(src.Length, items.Length));
		}

		static unsafe JValue[] Arguments(string signature, JniArgumentValue* parameters)
		{
			var arguments = new JValue[parameters == null ? 0 : CountParameters(signature)];
			for (var i = 0; i < arguments.Length; i++)
			{
				arguments[i] = parameters[i].ToJValue();
			}

			return arguments;
		}
	}
}
