// Stand-in for Mono.Android's Android.OS.Bundle: a map of keys to values.
using System.Collections.Generic;

namespace Android.OS
{
	public partial class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle other) { foreach (var pair in other._values) _values[pair.Key] = pair.Value; }

		public ICollection<string> KeySet() => _values.Keys;
		public bool ContainsKey(string key) => _values.ContainsKey(key);
		public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
		public void PutString(string key, string value) => _values[key] = value;
		public string GetString(string key) => Get(key) as string;
	}
}
