// Stand-in for Xamarin.AndroidX.RecyclerView's IItemTouchUIUtil: how a swiped or dragged view is moved.
using Android.Graphics;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
	public interface IItemTouchUIUtil : Android.Runtime.IJavaObject
	{
		void OnDraw(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive);
		void OnDrawOver(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive);
		void ClearView(View view);
		void OnSelected(View view);
	}
}
