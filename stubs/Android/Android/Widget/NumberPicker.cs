// Stand-in for Mono.Android's Android.Widget.NumberPicker: a value between a minimum and a maximum,
// shown (as Android's) in an EditText child with the displayed label of the value.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public partial class NumberPicker : LinearLayout
	{
		EditText _input;
		int _minValue;
		int _maxValue;
		int _value;
		string[] _displayedValues;

		public NumberPicker(Context context) : base(context) { Init(); }
		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
		public NumberPicker(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
		public NumberPicker(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(); }
		protected NumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }

		void Init()
		{
			Orientation = Orientation.Vertical;
			_input = new EditText(Context);
			AddView(_input);
			ShowValue();
		}

		public int MinValue
		{
			get => _minValue;
			set
			{
				if (value < 0)
					throw new ArgumentException("minValue must be >= 0");
				_minValue = value;
				if (_minValue > _value)
					_value = _minValue;
				ShowValue();
			}
		}

		public int MaxValue
		{
			get => _maxValue;
			set
			{
				if (value < 0)
					throw new ArgumentException("maxValue must be >= 0");
				_maxValue = value;
				if (_maxValue < _value)
					_value = _maxValue;
				ShowValue();
			}
		}

		/// <summary>Values outside the range are pulled back into it, as Android's.</summary>
		public int Value
		{
			get => _value;
			set
			{
				_value = Math.Max(_minValue, Math.Min(_maxValue, value));
				ShowValue();
			}
		}

		public bool WrapSelectorWheel { get; set; }

		public string[] GetDisplayedValues() => _displayedValues;

		public void SetDisplayedValues(string[] displayedValues)
		{
			_displayedValues = displayedValues;
			ShowValue();
		}

		public void SetTextColor(Color color) => _input?.SetTextColor(color);

		/// <summary>The label shown for the current value.</summary>
		public string DisplayedValue =>
			_displayedValues != null && _value - _minValue < _displayedValues.Length ? _displayedValues[_value - _minValue] : _value.ToString();

		void ShowValue() => _input?.SetText(DisplayedValue);

		/// <summary>A user turning the wheel to a value (a front end calls this): the scroll
		/// states go by, ending idle, and ValueChange tells the old and new value.</summary>
		public void PickValue(int value)
		{
			var old = _value;
			Scroll?.Invoke(this, new ScrollEventArgs(NumberPickerScrollState.TouchScroll));
			Value = value;
			if (old != _value)
				ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, _value));
			Scroll?.Invoke(this, new ScrollEventArgs(NumberPickerScrollState.Idle));
		}

		public event EventHandler<ScrollEventArgs> Scroll;
		public event EventHandler<ValueChangeEventArgs> ValueChanged;

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(NumberPickerScrollState scrollState) { ScrollState = scrollState; }
			public NumberPickerScrollState ScrollState { get; }
		}

		public class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(int oldVal, int newVal)
			{
				OldVal = oldVal;
				NewVal = newVal;
			}

			public int OldVal { get; }
			public int NewVal { get; }
		}
	}
}
