/*
 * Converts an image file at a path: one overload returns a string, and the other takes a width and
 * an output file name.
 */
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Sync.Download.Cover;

public interface ICoverConverter
{
    Task<string> Convert(string pathToImage);

    Task Convert(string pathToImage, int width, string outputFileName);
}
