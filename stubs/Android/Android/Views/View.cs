// Stand-in for Mono.Android's Android.Views.View family: views keep their properties and children
// and draw nothing; the host stand-in's terminal front end reads them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views.Accessibility;

namespace Android.Views
{
	public partial class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper() { }
		public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { ThemeResId = themeResId; }
		protected ContextThemeWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		/// <summary>The theme resource the wrapper was made with (0 when none was given).</summary>
		public int ThemeResId { get; private set; }

		public virtual void SetTheme(int resid) { ThemeResId = resid; }
	}

	public partial class View : Java.Lang.Object
	{
		static int _nextGeneratedId = 1;

		readonly List<EventHandler> _click = new List<EventHandler>();
		IOnClickListener _clickListener;
		IOnLongClickListener _longClickListener;
		IOnTouchListener _touchListener;
		IOnApplyWindowInsetsListener _insetsListener;
		ViewTreeObserver _viewTreeObserver;
		bool _attached;
		bool _enabled = true;
		ViewStates _visibility = ViewStates.Visible;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
		protected View(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public Context Context { get; }
		public ViewGroup Parent { get; internal set; }
		public virtual int Id { get; set; }
		public Java.Lang.Object Tag { get; set; }

		public ViewStates Visibility
		{
			get => _visibility;
			set => _visibility = value;
		}

		public virtual void SetVisibility(ViewStates visibility) => Visibility = visibility;

		/// <summary>True when this view and all its parents are visible (Android's isShown).</summary>
		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

		public virtual bool Enabled
		{
			get => _enabled;
			set => _enabled = value;
		}

		public bool Clickable { get; set; }
		public bool LongClickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool Pressed { get; set; }
		public bool Selected { get; set; }
		public bool HapticFeedbackEnabled { get; set; } = true;
		public bool HorizontalScrollBarEnabled { get; set; } = true;
		public bool VerticalScrollBarEnabled { get; set; } = true;
		public ScrollbarStyles ScrollBarStyle { get; set; }
		public bool ClipToOutline { get; set; }
		public bool KeepScreenOn { get; set; }
		public string ContentDescription { get; set; }
		public ImportantForAccessibility ImportantForAccessibility { get; set; }
		public ImportantForAutofill ImportantForAutofill { get; set; }
		public string[] AutofillHints { get; private set; }
		public void SetAutofillHints(params string[] autofillHints) => AutofillHints = autofillHints;
		public int LabelFor { get; set; }
		public float Alpha { get; set; } = 1f;
		public float TranslationX { get; set; }
		public float TranslationY { get; set; }
		public float Elevation { get; set; }
		public float Rotation { get; set; }
		public TextAlignment TextAlignment { get; set; }
		public OverScrollMode OverScrollMode { get; set; }
		public LayerType LayerType { get; private set; }
		public Paint LayerPaint { get; private set; }
		public IList<Rect> SystemGestureExclusionRects { get; set; } = new List<Rect>();

		StatusBarVisibility _systemUiVisibility;

		public StatusBarVisibility SystemUiVisibility
		{
			get => _systemUiVisibility;
			set
			{
				if (_systemUiVisibility == value)
					return;
				_systemUiVisibility = value;
				SystemUiVisibilityChange?.Invoke(this, new SystemUiVisibilityChangeEventArgs(value));
			}
		}

		public void SetLayerType(LayerType layerType, Paint paint)
		{
			LayerType = layerType;
			LayerPaint = paint;
		}

		// Background

		public Drawable Background { get; set; }
		public int BackgroundResource { get; private set; }

		public void SetBackground(Drawable background) => Background = background;
		public void SetBackgroundDrawable(Drawable background) => Background = background;

		public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

		public virtual void SetBackgroundResource(int resid)
		{
			BackgroundResource = resid;
			Background = null;
		}

		// Layout, padding, size

		public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public int MinimumWidth { get; private set; }
		public int MinimumHeight { get; private set; }
		public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
		public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;

		/// <summary>Places the view's top at y in its parent, through its translation.</summary>
		public void SetY(float y) => TranslationY = y - Top;

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }
		public bool IsLayoutRequested { get; private set; } = true;

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(GetDefaultSize(MinimumWidth, widthMeasureSpec), GetDefaultSize(MinimumHeight, heightMeasureSpec));
		}

		public static int GetDefaultSize(int size, int measureSpec)
		{
			var mode = MeasureSpec.GetMode(measureSpec);
			return mode == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
		}

		public static int ResolveSize(int size, int measureSpec)
		{
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.Exactly: return MeasureSpec.GetSize(measureSpec);
				case MeasureSpecMode.AtMost: return Math.Min(size, MeasureSpec.GetSize(measureSpec));
				default: return size;
			}
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		public void Layout(int l, int t, int r, int b)
		{
			int oldL = Left, oldT = Top, oldR = Right, oldB = Bottom;
			var changed = l != oldL || t != oldT || r != oldR || b != oldB;
			Left = l;
			Top = t;
			Right = r;
			Bottom = b;
			if (changed && (r - l != oldR - oldL || b - t != oldB - oldT))
				OnSizeChanged(r - l, b - t, oldR - oldL, oldB - oldT);
			OnLayout(changed, l, t, r, b);
			IsLayoutRequested = false;
			if (changed)
				LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, oldL, oldT, oldR, oldB));
			ViewTreeObserverOfRoot()?.DispatchOnGlobalLayout();
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		public virtual void RequestLayout()
		{
			IsLayoutRequested = true;
			Parent?.RequestLayout();
		}

		public virtual void ForceLayout() => IsLayoutRequested = true;

		/// <summary>Counts the redraw requests (nothing is drawn here).</summary>
		public int InvalidateCount { get; private set; }

		public virtual void Invalidate() => InvalidateCount++;
		public virtual void PostInvalidate() => Invalidate();
		public virtual void Invalidate(Android.Graphics.Rect dirty) => Invalidate();

		public virtual void Draw(Canvas canvas)
		{
			OnDraw(canvas);
			DispatchDraw(canvas);
		}

		protected virtual void OnDraw(Canvas canvas) { }

		protected virtual void DispatchDraw(Canvas canvas) { }

		public virtual void ScrollTo(int x, int y)
		{
			ScrollX = x;
			ScrollY = y;
		}

		public virtual void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);

		public virtual bool CanScrollHorizontally(int direction) => false;
		public virtual bool CanScrollVertically(int direction) => false;

		// Tree

		public View RootView
		{
			get
			{
				View view = this;
				while (view.Parent != null)
					view = view.Parent;
				return view;
			}
		}

		public ViewTreeObserver ViewTreeObserver
		{
			get
			{
				var root = RootView;
				return root._viewTreeObserver ??= new ViewTreeObserver();
			}
		}

		ViewTreeObserver ViewTreeObserverOfRoot() => RootView._viewTreeObserver;

		public View FindViewById(int id) => FindViewById<View>(id);

		/// <summary>Finds the view with the id in this view's tree; in a view group a layout was
		/// inflated into (this one or, from a window's decor, the content view), a view the layout
		/// names but nobody made yet is made now (as T).</summary>
		public T FindViewById<T>(int id) where T : View
		{
			var found = FindViewTraversal(id);
			if (found == null && this is ViewGroup group)
				found = group.InflatedLayoutHolder()?.AddLayoutChild(typeof(T), id);
			return found as T;
		}

		internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

		public static View Inflate(Context context, int resource, ViewGroup root) =>
			LayoutInflater.From(context).Inflate(resource, root);

		public static int GenerateViewId() => Interlocked.Increment(ref _nextGeneratedId);

		public bool IsAttachedToWindow => _attached;

		internal void DispatchAttachedToWindow()
		{
			if (_attached)
				return;
			_attached = true;
			OnAttachedToWindow();
			if (this is ViewGroup group)
				foreach (var child in group.Children)
					child.DispatchAttachedToWindow();
		}

		internal void DispatchDetachedFromWindow()
		{
			if (!_attached)
				return;
			if (this is ViewGroup group)
				foreach (var child in group.Children)
					child.DispatchDetachedFromWindow();
			OnDetachedFromWindow();
			_attached = false;
		}

		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }

		/// <summary>A token while the view is attached to a window; null otherwise, as Android's.</summary>
		public IBinder WindowToken => _attached ? RootView.WindowTokenOfRoot : null;

		WindowTokenBinder _windowToken;
		IBinder WindowTokenOfRoot => _windowToken ??= new WindowTokenBinder();

		sealed class WindowTokenBinder : Java.Lang.Object, IBinder { }

		public void GetLocationOnScreen(int[] location)
		{
			int x = 0, y = 0;
			for (View view = this; view != null; view = view.Parent)
			{
				x += view.Left - (view.Parent?.ScrollX ?? 0);
				y += view.Top - (view.Parent?.ScrollY ?? 0);
			}
			location[0] = x;
			location[1] = y;
		}

		public void GetLocationInWindow(int[] location) => GetLocationOnScreen(location);

		/// <summary>The part of the window the root view covers, less the insets the window was given.</summary>
		public void GetWindowVisibleDisplayFrame(Rect outRect)
		{
			var root = RootView;
			var insets = root.RootWindowInsets;
			outRect.Set(root.Left + (insets?.SystemWindowInsetLeft ?? 0), root.Top + (insets?.SystemWindowInsetTop ?? 0),
				root.Right - (insets?.SystemWindowInsetRight ?? 0), root.Bottom - (insets?.SystemWindowInsetBottom ?? 0));
		}

		public bool GetGlobalVisibleRect(Rect r)
		{
			var location = new int[2];
			GetLocationOnScreen(location);
			r.Set(location[0], location[1], location[0] + Width, location[1] + Height);
			return IsShown && Width > 0 && Height > 0;
		}

		public bool GetLocalVisibleRect(Rect r)
		{
			r.Set(0, 0, Width, Height);
			return IsShown && Width > 0 && Height > 0;
		}

		// Focus

		public bool IsFocused { get; private set; }
		public virtual bool HasFocus => IsFocused;

		public bool RequestFocus()
		{
			if (!Focusable && !FocusableInTouchMode)
				return false;
			if (!IsFocused)
			{
				RootView.ClearFocusInTree();
				IsFocused = true;
				FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			}
			return true;
		}

		public virtual void ClearFocus()
		{
			if (!IsFocused)
				return;
			IsFocused = false;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
		}

		void ClearFocusInTree()
		{
			ClearFocus();
			if (this is ViewGroup group)
				foreach (var child in group.Children)
					child.ClearFocusInTree();
		}

		// Listeners and events

		// As on Android, a view has one click listener: Click handlers stand in it (adding one
		// replaces a listener set before), and a listener set later replaces them.
		public event EventHandler Click
		{
			add { _click.Add(value); _clickListener = null; Clickable = true; }
			remove => _click.Remove(value);
		}

		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<GenericMotionEventArgs> GenericMotion;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;
		public event EventHandler<SystemUiVisibilityChangeEventArgs> SystemUiVisibilityChange;
		public event EventHandler<KeyEventArgs> KeyPress;

		public void SetOnClickListener(IOnClickListener l)
		{
			_clickListener = l;
			_click.Clear();
			if (l != null)
				Clickable = true;
		}

		public void SetOnLongClickListener(IOnLongClickListener l)
		{
			_longClickListener = l;
			if (l != null)
				LongClickable = true;
		}

		public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

		public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener) => _insetsListener = listener;

		/// <summary>Calls the click listener and the Click handlers; false when the view has none
		/// (a front end taps a view through this, as Android does on a tap).</summary>
		public virtual bool PerformClick()
		{
			var handled = false;
			if (_clickListener != null)
			{
				_clickListener.OnClick(this);
				handled = true;
			}
			foreach (var handler in _click.ToList())
			{
				handler(this, EventArgs.Empty);
				handled = true;
			}
			return handled;
		}

		public virtual bool PerformLongClick()
		{
			if (_longClickListener != null && _longClickListener.OnLongClick(this))
				return true;
			if (LongClick == null)
				return false;
			var args = new LongClickEventArgs(true);
			LongClick(this, args);
			return args.Handled;
		}

		public bool HasOnClickListeners => _clickListener != null || _click.Count > 0;

		/// <summary>Hands a touch to the touch listener and Touch handlers first, then to OnTouchEvent (Android's order).</summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			if (Enabled && _touchListener != null && _touchListener.OnTouch(this, e))
				return true;
			if (Enabled && Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		/// <summary>A finger lifted on a clickable view clicks it.</summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Enabled)
				return Clickable || LongClickable;
			if (!Clickable && !LongClickable)
				return false;
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					Pressed = true;
					break;
				case MotionEventActions.Up:
					if (Pressed)
						PerformClick();
					Pressed = false;
					break;
				case MotionEventActions.Cancel:
					Pressed = false;
					break;
			}
			return true;
		}

		public virtual bool DispatchGenericMotionEvent(MotionEvent e)
		{
			if (GenericMotion != null)
			{
				var args = new GenericMotionEventArgs(true, e);
				GenericMotion(this, args);
				if (args.Handled)
					return true;
			}
			return OnGenericMotionEvent(e);
		}

		public virtual bool OnGenericMotionEvent(MotionEvent e) => false;

		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			if (KeyPress != null)
			{
				var args = new KeyEventArgs(true, e.KeyCode, e);
				KeyPress(this, args);
				if (args.Handled)
					return true;
			}
			return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

		// Window insets

		/// <summary>The insets the window last dispatched to this view.</summary>
		public WindowInsets RootWindowInsets { get; private set; }

		public virtual WindowInsets DispatchApplyWindowInsets(WindowInsets insets)
		{
			RootWindowInsets = insets;
			return _insetsListener != null ? _insetsListener.OnApplyWindowInsets(this, insets) : OnApplyWindowInsets(insets);
		}

		public virtual WindowInsets OnApplyWindowInsets(WindowInsets insets) => insets;

		/// <summary>Hands the window's last insets to the tree again (none before the window gave any).</summary>
		public void RequestApplyInsets()
		{
			var root = RootView;
			if (root.RootWindowInsets != null)
				root.DispatchApplyWindowInsets(root.RootWindowInsets);
		}

		// Action modes ask the parents; a view outside any window gets none.

		public virtual ActionMode StartActionMode(ActionMode.ICallback callback) =>
			Parent?.StartActionModeForChild(this, callback);

		public virtual ActionMode StartActionMode(ActionMode.ICallback callback, ActionModeType type) =>
			Parent?.StartActionModeForChild(this, callback, type);

		// Accessibility

		public virtual void SendAccessibilityEvent(EventTypes eventType) =>
			SendAccessibilityEventUnchecked(AccessibilityEvent.Obtain(eventType));

		/// <summary>Hands the event to the context's accessibility manager (which keeps it).</summary>
		public virtual void SendAccessibilityEventUnchecked(AccessibilityEvent e)
		{
			e.Source = this;
			AccessibilityManager.Sent(e);
		}

		// Messages

		/// <summary>Runs the action on the UI thread's queue where there is one, else now.</summary>
		public bool Post(Action action)
		{
			var context = SynchronizationContext.Current;
			if (context != null)
				context.Post(_ => action(), null);
			else
				action();
			return true;
		}

		public bool Post(Java.Lang.IRunnable action) => Post(action.Run);

		public bool PostDelayed(Action action, long delayMillis)
		{
			var context = SynchronizationContext.Current;
			System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ =>
			{
				if (context != null)
					context.Post(__ => action(), null);
				else
					action();
			});
			return true;
		}
	}

	public partial class View
	{
		public interface IOnClickListener : Android.Runtime.IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnLongClickListener : Android.Runtime.IJavaObject
		{
			bool OnLongClick(View v);
		}

		public interface IOnTouchListener : Android.Runtime.IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public interface IOnApplyWindowInsetsListener : Android.Runtime.IJavaObject
		{
			WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
		}

		public interface IOnFocusChangeListener : Android.Runtime.IJavaObject
		{
			void OnFocusChange(View v, bool hasFocus);
		}

		/// <summary>Android's packing of a size and a mode into one int (mode in the two top bits).</summary>
		public static class MeasureSpec
		{
			const int ModeShift = 30;
			const int ModeMask = 0x3 << ModeShift;

			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
			public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class GenericMotionEventArgs : EventArgs
		{
			public GenericMotionEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}

		public class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
			public bool Handled { get; set; }
			public Keycode KeyCode { get; }
			public KeyEvent Event { get; }
		}

		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
			{
				Left = left; Top = top; Right = right; Bottom = bottom;
				OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
			}
			public int Left { get; }
			public int Top { get; }
			public int Right { get; }
			public int Bottom { get; }
			public int OldLeft { get; }
			public int OldTop { get; }
			public int OldRight { get; }
			public int OldBottom { get; }
		}

		public class SystemUiVisibilityChangeEventArgs : EventArgs
		{
			public SystemUiVisibilityChangeEventArgs(StatusBarVisibility visibility) { Visibility = visibility; }
			public StatusBarVisibility Visibility { get; }
		}
	}
}
