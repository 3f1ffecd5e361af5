/*
 * Checks an image by fully decoding the file into a bitmap.
 */
using System;
using Android.Graphics;
using Optional;

namespace Ralmetra.Droid.Native
{
	public class DroidImageChecker : IImageChecker
	{
		#region Implementation of IImageChecker

		public bool CheckImageIsValid(string path)
		{
			// A blank path throws rather than returning false.
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException(nameof(path));
			}

			try
			{
				var image = BitmapFactory.DecodeFile(path);
				// The decoder returns null for unreadable data, which maps to false, as does any
				// exception.
				return image.SomeNotNull().HasValue;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion
	}
}
