// Stand-in for the Galvorio.Agconnect.Config binding's LazyInputStream: a source of a configuration file
// that is opened only when the configuration is read.
using System.IO;
using Android.Content;

namespace Galvorio.Agconnect.Config
{
	public abstract partial class LazyInputStream : Java.Lang.Object
	{
		protected LazyInputStream(Context context)
		{
		}

		public abstract Stream Get(Context context);
	}
}
