/*
 * Declares rendering sample text at a font size from a TTF file to an image file, returning a
 * bool.
 */
namespace Ralmetra.Viewer.Font.TTF
{
    public interface ITtfPreviewImageGenerator
    {
        bool GeneratePreviewImage(string inputTtf, string outputImagePath, string text, double fontSize);
    }
}
