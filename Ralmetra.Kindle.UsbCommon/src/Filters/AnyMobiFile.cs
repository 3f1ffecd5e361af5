/*
 * Accepts a path when its extension, with the dot removed and lowercased, is mobi or azw. The file
 * itself is never opened.
 */
using System.IO;
using System.Threading.Tasks;

namespace Ralmetra.Kindle.UsbCommon.Filters
{
	public sealed class AnyMobiFile : IFileFilter
	{
		Task<bool> IFileFilter.AcceptAsync(string fullPath)
		{
			switch (Path.GetExtension(fullPath).TrimStart('.').ToLower())
			{
				case "mobi":
				case "azw":
					return Task.FromResult(true);
				default:
					return Task.FromResult(false);
			}
		}
	}
}
