// Stand-in for Mono.Android's Android.Views.View (the older app's members): the id of a view that has none, view
// animations (started, run to their end at once), invalidation of a part, key events before the IME, saved instance
// state, and the system UI visibility listener.
using Android.OS;

namespace Android.Views
{
	public partial class View
	{
		public const int NoId = -1;

		IOnSystemUiVisibilityChangeListener _systemUiVisibilityListener;

		public Android.Views.Animations.Animation Animation { get; private set; }

		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			Animation = animation;
			animation.Run();
		}

		public void ClearAnimation() => Animation = null;

		public virtual void Invalidate(int l, int t, int r, int b) => Invalidate();

		public virtual void PostInvalidate(int left, int top, int right, int bottom) => Invalidate(left, top, right, bottom);

		public virtual void PostInvalidateOnAnimation() => Invalidate();

		public virtual void PostInvalidateOnAnimation(int left, int top, int right, int bottom) => Invalidate(left, top, right, bottom);

		public virtual bool DispatchKeyEventPreIme(KeyEvent e) => false;

		protected virtual IParcelable OnSaveInstanceState() => BaseSavedState.EmptyState;

		protected virtual void OnRestoreInstanceState(IParcelable state) { }

		public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener l)
		{
			if (_systemUiVisibilityListener != null)
				SystemUiVisibilityChange -= NotifySystemUiVisibilityListener;
			_systemUiVisibilityListener = l;
			if (l != null)
				SystemUiVisibilityChange += NotifySystemUiVisibilityListener;
		}

		void NotifySystemUiVisibilityListener(object sender, SystemUiVisibilityChangeEventArgs e) =>
			_systemUiVisibilityListener?.OnSystemUiVisibilityChange(e.Visibility);

		public interface IOnSystemUiVisibilityChangeListener : Android.Runtime.IJavaObject
		{
			void OnSystemUiVisibilityChange(StatusBarVisibility visibility);
		}

		/// <summary>What a view keeps of its state across recreation; a subclass writes its own values after its super state.</summary>
		public class BaseSavedState : AbsSavedState
		{
			public BaseSavedState(IParcelable superState) : base(superState) { }

			public BaseSavedState(Parcel source) : base(source) { }
		}
	}

	public abstract class AbsSavedState : Java.Lang.Object, IParcelable
	{
		public static readonly AbsSavedState EmptyState = new EmptyAbsSavedState();

		protected AbsSavedState(IParcelable superState)
		{
			SuperState = superState;
		}

		protected AbsSavedState(Parcel source)
		{
			SuperState = source.ReadParcelable(null);
		}

		AbsSavedState() { }

		public IParcelable SuperState { get; }

		public virtual void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.WriteParcelable(SuperState, flags);

		public virtual int DescribeContents() => 0;

		sealed class EmptyAbsSavedState : AbsSavedState
		{
		}
	}
}
