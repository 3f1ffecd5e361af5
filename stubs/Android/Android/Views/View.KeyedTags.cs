// Stand-in for Mono.Android's Android.Views.View (the older app's members): tags kept under keys.
using System.Collections.Generic;

namespace Android.Views
{
	public partial class View
	{
		Dictionary<int, Java.Lang.Object> _keyedTags;

		public void SetTag(int key, Java.Lang.Object tag) => (_keyedTags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;

		public Java.Lang.Object GetTag(int key) => _keyedTags != null && _keyedTags.TryGetValue(key, out var tag) ? tag : null;
	}
}
