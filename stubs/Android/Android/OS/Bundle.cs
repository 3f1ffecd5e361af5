// Stand-in for Mono.Android's Android.OS.Bundle: a map of keys to values.
using System.Collections.Generic;

namespace Android.OS
{
	public partial class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle other) { foreach (var pair in other._values) _values[pair.Key] = pair.Value; }

		public ICollection<string> KeySet() => _values.Keys;
		public bool ContainsKey(string key) => _values.ContainsKey(key);
		public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
		public void PutString(string key, string value) => _values[key] = value;
		public string GetString(string key) => Get(key) as string;

		public int Size() => _values.Count;
		public bool IsEmpty => _values.Count == 0;
		public void Remove(string key) => _values.Remove(key);
		public void Clear() => _values.Clear();
		public void PutAll(Bundle other) { foreach (var pair in other._values) _values[pair.Key] = pair.Value; }

		public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
		public void PutBoolean(string key, bool value) => _values[key] = value;
		public void PutInt(string key, int value) => _values[key] = value;
		public void PutLong(string key, long value) => _values[key] = value;
		public void PutDouble(string key, double value) => _values[key] = value;
		public void PutFloat(string key, float value) => _values[key] = value;
		public void PutShort(string key, short value) => _values[key] = value;
		public void PutIntArray(string key, int[] value) => _values[key] = value;
		public void PutLongArray(string key, long[] value) => _values[key] = value;
		public void PutShortArray(string key, short[] value) => _values[key] = value;
		public void PutStringArray(string key, string[] value) => _values[key] = value;
		public void PutStringArrayList(string key, IList<string> value) => _values[key] = value;
		public void PutParcelable(string key, IParcelable value) => _values[key] = value;
		public void PutBundle(string key, Bundle value) => _values[key] = value;

		public bool GetBoolean(string key) => GetBoolean(key, false);
		public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool value ? value : defaultValue;
		public int GetInt(string key) => GetInt(key, 0);
		public int GetInt(string key, int defaultValue) => Get(key) is int value ? value : defaultValue;
		public long GetLong(string key) => GetLong(key, 0L);
		public long GetLong(string key, long defaultValue) => Get(key) is long value ? value : defaultValue;
		public double GetDouble(string key) => GetDouble(key, 0d);
		public double GetDouble(string key, double defaultValue) => Get(key) is double value ? value : defaultValue;
		public float GetFloat(string key) => GetFloat(key, 0f);
		public float GetFloat(string key, float defaultValue) => Get(key) is float value ? value : defaultValue;
		public short GetShort(string key) => Get(key) is short value ? value : (short)0;
		public int[] GetIntArray(string key) => Get(key) as int[];
		public long[] GetLongArray(string key) => Get(key) as long[];
		public short[] GetShortArray(string key) => Get(key) as short[];
		public string[] GetStringArray(string key) => Get(key) as string[];
		public IList<string> GetStringArrayList(string key) => Get(key) as IList<string>;
		public IParcelable GetParcelable(string key) => Get(key) as IParcelable;
		public Bundle GetBundle(string key) => Get(key) as Bundle;
	}
}
