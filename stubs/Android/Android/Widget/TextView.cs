// Stand-in for Mono.Android's Android.Widget.TextView: keeps its text, colours, font, size, lines
// and gravity; text changes go to its TextWatchers and TextChanged handlers as Android's do.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public partial class TextView : View
	{
		/// <summary>Android's default text size, 14sp.</summary>
		const float DefaultTextSizeSp = 14f;

		readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();
		string _text = string.Empty;
		Java.Lang.ICharSequence _formatted;

		public TextView(Context context) : base(context) { Init(); }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(); }
		protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }

		void Init()
		{
			Paint = new TextPaint(PaintFlags.AntiAlias) { TextSize = ScaledSize(ComplexUnitType.Sp, DefaultTextSizeSp) };
		}

		public TextPaint Paint { get; private set; }

		public virtual string Text
		{
			get => _text;
			set => SetText(value);
		}

		/// <summary>The text with its markup, when it was given one.</summary>
		public Java.Lang.ICharSequence TextFormatted
		{
			get => _formatted ?? new SpannedString(_text);
			set
			{
				SetText(value?.ToString());
				_formatted = value;
			}
		}

		public void SetText(string text)
		{
			text ??= string.Empty;
			var old = _text;
			text = Filtered(text, old);
			var was = new SpannedString(old);
			foreach (var watcher in _watchers.ToList())
				watcher.BeforeTextChanged(was, 0, old.Length, text.Length);
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, text.Length));
			_text = text;
			_formatted = null;
			var now = new SpannedString(text);
			foreach (var watcher in _watchers.ToList())
				watcher.OnTextChanged(now, 0, old.Length, text.Length);
			TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
			var editable = new Editable(text);
			foreach (var watcher in _watchers.ToList())
				watcher.AfterTextChanged(editable);
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
		}

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);
		public void RemoveTextChangedListener(ITextWatcher watcher) => _watchers.Remove(watcher);

		/// <summary>The keyboard's action key on this field (a front end presses it here).</summary>
		public bool OnEditorAction(ImeAction actionCode)
		{
			if (_editorActionListener != null && _editorActionListener.OnEditorAction(this, actionCode, null))
				return true;
			if (EditorAction == null)
				return false;
			var args = new EditorActionEventArgs(false, actionCode, null);
			EditorAction(this, args);
			return args.Handled;
		}

		public string Hint { get; set; }
		public ImeAction ImeOptions { get; set; }
		public InputTypes InputType { get; set; } = InputTypes.ClassText;

		// Colours

		public Color CurrentTextColor { get; private set; } = Color.Black;
		public Android.Content.Res.ColorStateList TextColors { get; private set; }
		public Color CurrentHintTextColor { get; private set; } = Color.Gray;

		public void SetTextColor(Color color)
		{
			CurrentTextColor = color;
			Paint.Color = color;
			TextColors = new Android.Content.Res.ColorStateList(new[] { new int[0] }, new int[] { color });
		}

		public void SetTextColor(Android.Content.Res.ColorStateList colors)
		{
			TextColors = colors;
			if (colors != null)
				SetTextColor(new Color(colors.DefaultColor));
		}

		public void SetHintTextColor(Color color) => CurrentHintTextColor = color;

		public Color LinkTextColor { get; private set; } = Color.Blue;

		public void SetLinkTextColor(Color color) => LinkTextColor = color;

		/// <summary>Makes the text field exactly this many pixels tall.</summary>
		public void SetHeight(int pixels) => SetMinimumHeight(pixels);

		public float ShadowRadius { get; private set; }
		public float ShadowDx { get; private set; }
		public float ShadowDy { get; private set; }
		public Color ShadowColor { get; private set; }

		public void SetShadowLayer(float radius, float dx, float dy, Color color)
		{
			ShadowRadius = radius;
			ShadowDx = dx;
			ShadowDy = dy;
			ShadowColor = color;
		}

		// Font and size

		public Typeface Typeface
		{
			get => Paint.Typeface;
			set => Paint.SetTypeface(value);
		}

		public virtual void SetTypeface(Typeface tf) => Typeface = tf;

		public virtual void SetTypeface(Typeface tf, TypefaceStyle style) =>
			Typeface = style == TypefaceStyle.Normal && tf != null ? tf : Typeface.Create(tf, style);

		/// <summary>The text size in pixels.</summary>
		public float TextSize
		{
			get => Paint.TextSize;
			set => SetTextSize(ComplexUnitType.Sp, value);
		}

		public void SetTextSize(ComplexUnitType unit, float size) => Paint.TextSize = ScaledSize(unit, size);

		float ScaledSize(ComplexUnitType unit, float size)
		{
			var metrics = Context?.Resources?.DisplayMetrics;
			switch (unit)
			{
				case ComplexUnitType.Dip: return size * (metrics?.Density ?? 1f);
				case ComplexUnitType.Sp: return size * (metrics?.ScaledDensity ?? 1f);
				case ComplexUnitType.Pt: return size * (metrics?.Xdpi ?? 160f) / 72f;
				case ComplexUnitType.In: return size * (metrics?.Xdpi ?? 160f);
				case ComplexUnitType.Mm: return size * (metrics?.Xdpi ?? 160f) / 25.4f;
				default: return size;
			}
		}

		public int MinWidth { get; private set; }
		public void SetMinWidth(int minPixels) => MinWidth = minPixels;

		public bool IsAllCaps { get; private set; }
		public void SetAllCaps(bool allCaps) => IsAllCaps = allCaps;

		public bool IncludeFontPadding { get; private set; } = true;
		public void SetIncludeFontPadding(bool includepad) => IncludeFontPadding = includepad;

		// Lines

		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public int MaxLines { get; private set; } = int.MaxValue;

		public virtual void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetLines(int lines) => MaxLines = lines;

		public void SetSingleLine() => SetSingleLine(true);

		public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;

		/// <summary>The text broken into lines of the view's width (none before it is laid out).</summary>
		public Layout Layout
		{
			get
			{
				var width = Width - PaddingLeft - PaddingRight;
				return width > 0 ? new StaticLayout(IsAllCaps ? _text.ToUpperInvariant() : _text, Paint, width, Android.Text.Layout.Alignment.AlignNormal, 1f, 0f, IncludeFontPadding) : null;
			}
		}

		/// <summary>The lines the text takes at the view's width (its paragraphs before it is laid out), at most MaxLines.</summary>
		public int LineCount => Math.Min(MaxLines, Layout?.LineCount ?? _text.Split('\n').Length);

		// Compound drawables

		public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];
		public int[] CompoundDrawableResources { get; private set; } = new int[4];
		public int CompoundDrawablePadding { get; set; }

		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) =>
			CompoundDrawableResources = new[] { left, top, right, bottom };

		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
			CompoundDrawables = new[] { left, top, right, bottom };

		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
			CompoundDrawables = new[] { left, top, right, bottom };

		/// <summary>What TextView.EditorAction's handlers get.</summary>
		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}

		sealed class Editable : SpannedString, IEditable
		{
			public Editable(string text) : base(text) { }
		}
	}
}
