// Stand-in for the Support Library's Android.Support.V4.App.Fragment (its saved state and Instantiate): what the
// fragment manager saves of it is what its OnSaveInstanceState puts in the bundle; Instantiate makes a fragment
// of the class named (its .NET type's full name, as Java.Lang.Class names it) through its empty constructor.
using System;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.App
{
	public partial class Fragment
	{
		internal override void DispatchSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

		public static Fragment Instantiate(Context context, string fname) => Instantiate(context, fname, null);

		public static Fragment Instantiate(Context context, string fname, Bundle args)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies()
				.Select(assembly => assembly.GetType(fname, false))
				.FirstOrDefault(t => t != null)
				?? throw new Java.Lang.ClassNotFoundException(fname);
			var fragment = (Fragment)Activator.CreateInstance(type);
			if (args != null)
				fragment.Arguments = args;
			return fragment;
		}
	}
}
