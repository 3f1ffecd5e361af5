// Stand-in for Mono.Android's Android.Runtime.JavaList: a list that Java code can hold.
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
	public partial class JavaList : Java.Lang.Object, IList
	{
		readonly ArrayList _items = new ArrayList();

		public JavaList() { }
		public JavaList(IEnumerable items) { foreach (var item in items) _items.Add(item); }

		public object this[int index] { get => _items[index]; set => _items[index] = value; }
		public int Count => _items.Count;
		public bool IsFixedSize => false;
		public bool IsReadOnly => false;
		public bool IsSynchronized => false;
		public object SyncRoot => _items.SyncRoot;
		public int Add(object value) => _items.Add(value);
		public void Clear() => _items.Clear();
		public bool Contains(object value) => _items.Contains(value);
		public void CopyTo(System.Array array, int index) => _items.CopyTo(array, index);
		public IEnumerator GetEnumerator() => _items.GetEnumerator();
		public int IndexOf(object value) => _items.IndexOf(value);
		public void Insert(int index, object value) => _items.Insert(index, value);
		public void Remove(object value) => _items.Remove(value);
		public void RemoveAt(int index) => _items.RemoveAt(index);
		public bool IsEmpty => _items.Count == 0;
	}

	public partial class JavaList<T> : JavaList, IList<T>
	{
		public JavaList() { }
		public JavaList(IEnumerable<T> items) : base(items) { }

		public new T this[int index] { get => (T)base[index]; set => base[index] = value; }
		public void Add(T item) => base.Add(item);
		public bool Contains(T item) => base.Contains(item);
		public void CopyTo(T[] array, int arrayIndex) => base.CopyTo(array, arrayIndex);
		public int IndexOf(T item) => base.IndexOf(item);
		public void Insert(int index, T item) => base.Insert(index, item);
		public bool Remove(T item)
		{
			var index = base.IndexOf(item);
			if (index < 0) return false;
			RemoveAt(index);
			return true;
		}

		public new IEnumerator<T> GetEnumerator()
		{
			foreach (var item in (IEnumerable)this)
			{
				yield return (T)item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => base.GetEnumerator();
	}
}
