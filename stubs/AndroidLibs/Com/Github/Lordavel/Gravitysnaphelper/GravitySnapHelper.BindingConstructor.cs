// Stand-in for the GravitySnapHelper binding's Com.Github.Lordavel.Gravitysnaphelper.GravitySnapHelper
// (continued): the constructor its binding subclasses (the bindings' GravityPagerSnapHelper) chain to, and the
// snap listener type they take.
using System;
using Android.Runtime;

namespace Com.Github.Lordavel.Gravitysnaphelper
{
	public partial class GravitySnapHelper
	{
		protected GravitySnapHelper(IntPtr javaReference, JniHandleOwnership transfer) { }

		public interface ISnapListener : IJavaObject
		{
		}
	}
}
