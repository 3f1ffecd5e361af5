// Stand-in for Xamarin.AndroidX.RecyclerView's ItemTouchHelper: swipe and drag of a list's items. There
// is no touch here, so its callback is only called by whoever swipes an item through Swipe (the host's
// swipe of a listed row), in the order the library calls it for a finger's swipe.
using Android.Graphics;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
	public partial class ItemTouchHelper : RecyclerView.ItemDecoration
	{
		public const int Left = 4;
		public const int Right = 8;
		public const int ActionStateIdle = 0;
		public const int ActionStateSwipe = 1;

		readonly Callback _callback;
		RecyclerView _recyclerView;

		public ItemTouchHelper(Callback callback)
		{
			_callback = callback;
		}

		public void AttachToRecyclerView(RecyclerView recyclerView)
		{
			_recyclerView?.RemoveItemDecoration(this);
			_recyclerView = recyclerView;
			_recyclerView?.AddItemDecoration(this);
		}

		/// <summary>
		/// A finger's swipe of an item's view holder across the list in a direction (Left or Right), as the
		/// library calls the callback: the holder is selected, drawn moved with the finger while it is down,
		/// the selection ends as it is lifted past the swipe threshold, the view is drawn on to the list's
		/// edge, then it is swiped.
		/// </summary>
		public void Swipe(RecyclerView.ViewHolder viewHolder, int direction)
		{
			var edge = direction == Left ? -_recyclerView.Width : _recyclerView.Width;
			void Draw(float dX, bool isCurrentlyActive)
			{
				var canvas = new Canvas();
				_callback.OnChildDraw(canvas, _recyclerView, viewHolder, dX, 0f, ActionStateSwipe, isCurrentlyActive);
				_callback.OnChildDrawOver(canvas, _recyclerView, viewHolder, dX, 0f, ActionStateSwipe, isCurrentlyActive);
			}

			_callback.OnSelectedChanged(viewHolder, ActionStateSwipe);
			Draw(edge / 4f, true);
			Draw(edge / 2f, true);
			_callback.OnSelectedChanged(null, ActionStateIdle);
			Draw(edge, false);
			_callback.OnSwiped(viewHolder, direction);
		}

		public abstract partial class Callback : Java.Lang.Object
		{
			public static IItemTouchUIUtil DefaultUIUtil { get; } = new TranslationUIUtil();

			public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

			public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

			public virtual float GetSwipeThreshold(RecyclerView.ViewHolder viewHolder) => .5f;

			public virtual float GetSwipeVelocityThreshold(float defaultValue) => defaultValue;

			public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
			{
				if (viewHolder != null)
				{
					DefaultUIUtil.OnSelected(viewHolder.ItemView);
				}
			}

			public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
				=> DefaultUIUtil.ClearView(viewHolder.ItemView);

			public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
				=> DefaultUIUtil.OnDraw(c, recyclerView, viewHolder.ItemView, dX, dY, actionState, isCurrentlyActive);

			public virtual void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
				=> DefaultUIUtil.OnDrawOver(c, recyclerView, viewHolder.ItemView, dX, dY, actionState, isCurrentlyActive);
		}

		public abstract partial class SimpleCallback : Callback
		{
			protected SimpleCallback(int dragDirs, int swipeDirs)
			{
				DragDirs = dragDirs;
				SwipeDirs = swipeDirs;
			}

			public int DragDirs { get; }
			public int SwipeDirs { get; }
		}

		/// <summary>Moves a swiped view by its translation, as the library does.</summary>
		sealed class TranslationUIUtil : Java.Lang.Object, IItemTouchUIUtil
		{
			public void OnDraw(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive)
			{
				view.TranslationX = dX;
				view.TranslationY = dY;
			}

			public void OnDrawOver(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive) { }

			public void ClearView(View view)
			{
				view.TranslationX = 0f;
				view.TranslationY = 0f;
			}

			public void OnSelected(View view) { }
		}
	}
}
