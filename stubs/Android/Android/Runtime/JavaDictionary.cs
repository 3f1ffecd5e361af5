// Stand-in for Mono.Android's Android.Runtime.JavaDictionary<K,V>: a java.util.Map that .NET code reads as
// a dictionary; the handle of a map given to Java, and the dictionary of a map Java gives.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
	public partial class JavaDictionary<K, V> : Java.Lang.Object
	{
		readonly Dictionary<K, V> _items;

		JavaDictionary(IDictionary<K, V> items) { _items = new Dictionary<K, V>(items); }

		public static IDictionary<K, V> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
			=> GetObject<JavaDictionary<K, V>>(handle, transfer)?._items;

		public static IntPtr ToLocalJniHandle(IDictionary<K, V> dictionary)
			=> dictionary == null ? IntPtr.Zero : JNIEnv.ToLocalJniHandle(new JavaDictionary<K, V>(dictionary));
	}
}
