/*
 * Builds file names and paths for font preview images and checks whether an item's preview exists.
 * The Option results allow for a missing name or path.
 */
using Ralmetra.Mobile.Db.Font.Models;
using Optional;
namespace Ralmetra.Mobile.Db.Font
{
	public interface IFontFileService
	{
		Option<string> CreateImagePreviewFileName();

		bool ImagePreviewFileExists(IFontItem fontItem);

		Option<string> GetAbsolutePathForImagePreview(IFontItem fontItem);

		string GetAbsolutePathForImagePreview(string fileName);

		string GetPathForImagePreview(string fileName);
	}
}
