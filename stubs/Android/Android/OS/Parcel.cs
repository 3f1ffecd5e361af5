// Stand-in for Mono.Android's Android.OS.Parcel and ParcelableWriteFlags: values written in order and read back in
// the same order (a parcelable is kept as it is).
using System.Collections.Generic;

namespace Android.OS
{
	public sealed class Parcel : Java.Lang.Object
	{
		readonly List<object> _values = new List<object>();
		int _position;

		public static Parcel Obtain() => new Parcel();

		public int DataPosition() => _position;

		public void SetDataPosition(int pos) => _position = pos;

		public void WriteInt(int val) => _values.Add(val);

		public int ReadInt() => (int)_values[_position++];

		public void WriteString(string val) => _values.Add(val);

		public string ReadString() => (string)_values[_position++];

		public void WriteParcelable(IParcelable p, ParcelableWriteFlags parcelableFlags) => _values.Add(p);

		public IParcelable ReadParcelable(Java.Lang.ClassLoader loader) => (IParcelable)_values[_position++];

		public void Recycle()
		{
			_values.Clear();
			_position = 0;
		}
	}

	[System.Flags]
	public enum ParcelableWriteFlags
	{
		None = 0,
		ReturnValue = 1,
	}
}
