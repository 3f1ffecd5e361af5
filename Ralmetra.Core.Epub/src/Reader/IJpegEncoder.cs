/*
 * Disposable encoder saving a JPEG to a stream with given size, rotation and quality.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Epub.Reader
{
	public interface IJpegEncoder : IDisposable
	{
		void SaveJpeg (Stream output, int width, int height, int rotation, int quality);
	}
}
