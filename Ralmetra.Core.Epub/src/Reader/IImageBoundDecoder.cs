using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Core.Epub.Reader
{
	/// <summary>
	/// T is the platform image type; the same decoded object and raw bytes go back into
	/// GetWriteable for re-encoding. Size is updated only when decoded width and height are
	/// positive, so callers should check it for zero.
	/// </summary>
	public interface IImageBoundDecoder <T>
	{
		/// <summary>
		/// Decodes the bytes into an image object and if <see cref="ImageSize.Width" /> and <see cref="ImageSize.Height" />
		/// are positive numbers updates given <see cref="ImageSize" /> object.
		/// </summary>
		/// <returns>The image and bound.</returns>
		/// <param name="size">Size.</param>
		/// <param name="imgData">Image data.</param>
		T DecodeImageAndBound (ImageSize size, byte[] imgData);

		/// <summary>
		/// Gets the writeable.
		/// </summary>
		/// <returns>The writeable.</returns>
		/// <param name="decoded">Decoded.</param>
		/// <param name="imgData">Image data.</param>
		IJpegEncoder GetWriteable (T decoded, byte[] imgData);
	}
}
