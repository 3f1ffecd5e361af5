// Stand-in for the Android Support Library's Android.Support.V4.App.Fragment (the older name of
// AndroidX's Fragment): a piece of an activity's UI that its fragment manager keeps by tag.
using System;
using Android.Runtime;

namespace Android.Support.V4.App
{
	public partial class Fragment : Java.Lang.Object
	{
		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>The tag the fragment was added under.</summary>
		public string Tag { get; internal set; }

		/// <summary>The manager the fragment was added to; null once removed.</summary>
		public FragmentManager FragmentManager { get; internal set; }
	}
}
