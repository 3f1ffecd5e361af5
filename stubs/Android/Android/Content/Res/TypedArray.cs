// Stand-in for Mono.Android's Android.Content.Res.TypedArray: the attribute values read from a
// view's attribute set (attributes not set give the caller's default).
using System.Collections.Generic;

namespace Android.Content.Res
{
	public partial class TypedArray : Java.Lang.Object
	{
		readonly IReadOnlyDictionary<int, object> _values;

		internal TypedArray(IReadOnlyDictionary<int, object> values)
		{
			_values = values ?? new Dictionary<int, object>();
		}

		public int Length() => _values.Count;
		public bool HasValue(int index) => _values.ContainsKey(index);

		T Get<T>(int index, T defValue) => _values.TryGetValue(index, out var value) && value is T typed ? typed : defValue;

		public bool GetBoolean(int index, bool defValue) => Get(index, defValue);
		public int GetInt(int index, int defValue) => Get(index, defValue);
		public int GetInteger(int index, int defValue) => Get(index, defValue);
		public float GetFloat(int index, float defValue) => Get(index, defValue);
		public Android.Graphics.Color GetColor(int index, int defValue) => new Android.Graphics.Color(Get(index, defValue));
		public int GetResourceId(int index, int defValue) => Get(index, defValue);
		public int GetDimensionPixelSize(int index, int defValue) => Get(index, defValue);
		public int GetDimensionPixelOffset(int index, int defValue) => Get(index, defValue);
		public float GetDimension(int index, float defValue) => Get(index, defValue);
		public string GetString(int index) => Get<string>(index, null);

		public void Recycle() { }
	}
}
