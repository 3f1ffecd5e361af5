// Stand-in for the Xamarin Android Support Library's Android.Support.V4.App.Fragment (support-v4, the library
// AndroidX replaced): the older code's fragment, AndroidX's fragment under its older name, with the arguments
// and the attach/detach/save hooks that code overrides.
using System;
using Android.OS;
using Android.Runtime;

namespace Android.Support.V4.App
{
	public partial class Fragment : AndroidX.Fragment.App.Fragment
	{
		public Fragment() { }
		protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Bundle Arguments { get; set; }

		public virtual void OnAttach(Android.App.Activity activity) { }

		public virtual void OnDetach() { }

		public virtual void OnSaveInstanceState(Bundle outState) { }
	}
}
