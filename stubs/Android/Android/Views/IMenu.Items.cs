// Stand-in for Mono.Android's Android.Views.IMenu (more members): adding, counting and clearing items.
namespace Android.Views
{
	public partial interface IMenu
	{
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem GetItem(int index);
		int Size();
		void Clear();
	}
}
