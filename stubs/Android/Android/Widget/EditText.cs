// Stand-in for Mono.Android's Android.Widget.EditText: an editable text field (its text, selection and focus).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public partial class EditText : TextView
	{
		public EditText(Context context) : base(context) { Init(); }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Init(); }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(); }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(); }
		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Init(); }

		void Init()
		{
			Focusable = true;
			FocusableInTouchMode = true;
			Clickable = true;
		}

		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		public void SetSelection(int index) => SetSelection(index, index);

		public void SetSelection(int start, int stop)
		{
			if (start < 0 || stop > Text.Length)
				throw new IndexOutOfRangeException("setSelection(" + start + ", " + stop + ") out of range");
			SelectionStart = start;
			SelectionEnd = stop;
		}
	}
}
