// Stand-in for Mono.Android's Android.Content.ContentValues: column values for an insert or update.
using System.Collections.Generic;

namespace Android.Content
{
	public sealed partial class ContentValues : Java.Lang.Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public ICollection<string> KeySet() => _values.Keys;
		public int Size() => _values.Count;
		public bool ContainsKey(string key) => _values.ContainsKey(key);
		public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
		public string GetAsString(string key) => Get(key)?.ToString();
		public void Put(string key, string value) => _values[key] = value;
		public void Put(string key, int value) => _values[key] = value;
		public void Put(string key, long value) => _values[key] = value;
		public void Put(string key, bool value) => _values[key] = value;
		public void Put(string key, double value) => _values[key] = value;
	}
}
