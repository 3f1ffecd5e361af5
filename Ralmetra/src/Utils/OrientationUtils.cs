/*
 * Extension methods that map the viewer orientation setting to Android screen and resource
 * orientation values.
 */
using System;
using Android.Content.Res;
using Android.Content.PM;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Utils
{
	public static class OrientationUtils
	{
		/// <summary>
		/// AUTO becomes Unspecified, so the system picks the orientation; any value besides the
		/// three handled throws NotSupportedException with that value's name.
		/// </summary>
		public static ScreenOrientation ToAndroidOrientation(this ViewerOrientation or)
		{
			switch (or)
			{
				case ViewerOrientation.AUTO:
					return ScreenOrientation.Unspecified;
				case ViewerOrientation.LANDSCAPE:
					return ScreenOrientation.Landscape;
				case ViewerOrientation.PORTRAIT:
					return ScreenOrientation.Portrait;
			}
			throw new NotSupportedException(or.ToString());
		}

		/// <summary>
		/// Same mapping for resource orientation, with AUTO becoming Undefined; unhandled values
		/// throw as well.
		/// </summary>
		public static Orientation ToAndroidResOrientation(this ViewerOrientation or)
		{
			switch (or)
			{
				case ViewerOrientation.AUTO:
					return Orientation.Undefined;
				case ViewerOrientation.LANDSCAPE:
					return Orientation.Landscape;
				case ViewerOrientation.PORTRAIT:
					return Orientation.Portrait;
			}
			throw new NotSupportedException(or.ToString());
		}
	}
}
