// Stand-in for Mono.Android's Android.Widget.Spinner: a drop-down choice of its adapter's items; the selected item
// (SetSelection, or a front end's pick) is SelectedItem, and ItemSelected hears it.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
	public partial class Spinner : AbsSpinner
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public abstract partial class AbsSpinner : AdapterView
	{
		ISpinnerAdapter _adapter;

		protected AbsSpinner(Context context) : base(context) { }
		protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public override IAdapter RawAdapter
		{
			get => _adapter;
			set => Adapter = (ISpinnerAdapter)value;
		}

		/// <summary>The items to choose from; setting them selects the first (as Android's does).</summary>
		public ISpinnerAdapter Adapter
		{
			get => _adapter;
			set
			{
				_adapter = value;
				SetSelection(_adapter != null && _adapter.Count > 0 ? 0 : InvalidPosition);
			}
		}

		public int Count => _adapter?.Count ?? 0;
	}
}
