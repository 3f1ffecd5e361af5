// Stand-in for Mono.Android's Android.Content.ISharedPreferences: named values kept in a file.
using System.Collections.Generic;

namespace Android.Content
{
	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		bool GetBoolean(string key, bool defValue);
		float GetFloat(string key, float defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}
}
