// Stand-in for Mono.Android's Android.Views.View (the older app's members): tags kept under keys, the view's
// resources (its context's), and the position of a child view in an adapter view.
using System.Collections.Generic;

namespace Android.Views
{
	public partial class View
	{
		Dictionary<int, Java.Lang.Object> _keyedTags;

		public Android.Content.Res.Resources Resources => Context?.Resources;

		public void SetTag(int key, Java.Lang.Object tag) => (_keyedTags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;

		public Java.Lang.Object GetTag(int key) => _keyedTags != null && _keyedTags.TryGetValue(key, out var tag) ? tag : null;
	}
}
