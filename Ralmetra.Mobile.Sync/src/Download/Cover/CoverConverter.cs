/*
 * Converts downloaded cover images through the subclass's InternalConvert overloads and keeps
 * conversion errors from escaping: they are only logged as warnings.
 */
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Sync.Download.Cover;

namespace Ralmetra.Mobile.Sync.Download.Cover;

public abstract class CoverConverter : ICoverConverter, IKindleCoverConverter
{
	protected abstract Task<bool> InternalConvert(string source, string destination);
	protected abstract Task InternalConvert(string source, int width, string destination);

	public async Task<string> Convert(string pathToImage)
	{
		var fileName = Path.GetFileNameWithoutExtension(pathToImage);
		var directory = Path.GetDirectoryName(pathToImage);
		// Example: /covers/abc.jpg gives /covers/conv_abc, with no extension; a null directory
		// gives a relative path.
		var convertedPath = Path.Combine(directory ?? string.Empty, "conv_" + fileName);
		try
		{
			if (await InternalConvert(pathToImage, convertedPath))
			{
				return convertedPath;
			}
		}
		catch (Exception e)
		{
			this.LogWarning("Convert pathToImage" + pathToImage, e);
		}

		// Reached when InternalConvert returns false or throws, so callers see a skipped
		// conversion as a result equal to their input.
		return pathToImage;
	}

	public virtual async Task Convert(string pathToImage, int width, string outputFileName)
	{
		try
		{
			var convertedPath = Path.Combine(Path.GetDirectoryName(pathToImage) ?? string.Empty,
				outputFileName);
			await InternalConvert(pathToImage, width, convertedPath);
		}
		catch (Exception e)
		{
			this.LogWarning("Convert pathToImage" + pathToImage, e);
		}
	}
}
