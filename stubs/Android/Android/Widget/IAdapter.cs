// Stand-in for Mono.Android's Android.Widget.IAdapter, IListAdapter and ISpinnerAdapter: the items an adapter view shows.
using Android.Views;

namespace Android.Widget
{
	public interface IAdapter : Android.Runtime.IJavaObject
	{
		int Count { get; }

		Java.Lang.Object GetItem(int position);

		long GetItemId(int position);

		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}
}
