// Stand-in for Mono.Android's Android.Content.Res.TypedArray (the older app's members): walking the attributes that
// were set (their indexes, in order).
using System.Linq;

namespace Android.Content.Res
{
	public partial class TypedArray
	{
		public int IndexCount => _values.Count;

		public int GetIndex(int at) => _values.Keys.OrderBy(index => index).ElementAt(at);
	}
}
