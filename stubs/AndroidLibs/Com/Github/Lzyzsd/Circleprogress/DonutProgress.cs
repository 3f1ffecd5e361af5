// Stand-in for the CircleProgress binding's Com.Github.Lzyzsd.Circleprogress.DonutProgress: a ring
// progress view that keeps its progress, text and look (nothing is drawn).
using System;
using Android.Content;
using Android.Runtime;

namespace Com.Github.Lzyzsd.Circleprogress
{
	public partial class DonutProgress : Android.Views.View
	{
		float _progress;

		public DonutProgress(Context context) : base(context) { }
		protected DonutProgress(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int Max { get; set; } = 100;

		/// <summary>As the library does, a progress above Max wraps around.</summary>
		public float Progress
		{
			get => _progress;
			set
			{
				_progress = Max > 0 && value > Max ? value % Max : value;
				Invalidate();
			}
		}

		public string Text { get; set; }
		public float TextSize { get; set; }
		public int TextColor { get; set; }
		public int StartingDegree { get; set; }
		public int FinishedStrokeColor { get; set; }
		public int UnfinishedStrokeColor { get; set; }
		public float FinishedStrokeWidth { get; set; }
		public float UnfinishedStrokeWidth { get; set; }
	}
}
