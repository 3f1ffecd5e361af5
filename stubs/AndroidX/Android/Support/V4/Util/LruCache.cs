// Stand-in for Xamarin.Android.Support.Compat's Android.Support.V4.Util.LruCache: keeps at most maxSize
// entries and drops the least recently used one when a put goes over.
using System.Collections.Generic;

namespace Android.Support.V4.Util
{
	public class LruCache : Java.Lang.Object
	{
		readonly int _maxSize;
		readonly Dictionary<object, LinkedListNode<KeyValuePair<object, Java.Lang.Object>>> _entries = new Dictionary<object, LinkedListNode<KeyValuePair<object, Java.Lang.Object>>>();
		readonly LinkedList<KeyValuePair<object, Java.Lang.Object>> _order = new LinkedList<KeyValuePair<object, Java.Lang.Object>>();

		public LruCache(int maxSize)
		{
			if (maxSize <= 0)
				throw new Java.Lang.IllegalArgumentException("maxSize <= 0");
			_maxSize = maxSize;
		}

		public Java.Lang.Object Get(object key)
		{
			if (key == null)
				throw new Java.Lang.NullPointerException("key == null");
			lock (_entries)
			{
				if (!_entries.TryGetValue(key, out var node))
					return null;
				_order.Remove(node);
				_order.AddFirst(node);
				return node.Value.Value;
			}
		}

		public Java.Lang.Object Put(object key, Java.Lang.Object value)
		{
			if (key == null || value == null)
				throw new Java.Lang.NullPointerException("key == null || value == null");
			lock (_entries)
			{
				Java.Lang.Object previous = null;
				if (_entries.TryGetValue(key, out var old))
				{
					previous = old.Value.Value;
					_order.Remove(old);
				}
				_entries[key] = _order.AddFirst(new KeyValuePair<object, Java.Lang.Object>(key, value));
				while (_order.Count > _maxSize)
				{
					_entries.Remove(_order.Last.Value.Key);
					_order.RemoveLast();
				}
				return previous;
			}
		}
	}
}
