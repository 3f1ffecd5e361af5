/*
 * Decodes image bytes within an ImageSize into T, then wraps it for JPEG output.
 */
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Core.Epub.Reader
{
    public interface IImageBoundDecoder<T>
    {
        T DecodeImageAndBound(ImageSize size, byte[] imgData);

        IJpegEncoder GetWriteable(T decoded, byte[] imgData);
    }
}
