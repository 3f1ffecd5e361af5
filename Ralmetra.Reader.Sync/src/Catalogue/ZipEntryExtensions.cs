using System.IO;
using System.Text;
using Ionic.Zip;

namespace Ralmetra.Reader.Sync.Catalogue
{
	internal static class ZipEntryExtensions
	{
		/// <summary>
		/// The entry's contents read as UTF-8 text.
		/// </summary>
		internal static string ExtractUTF8String(this ZipEntry entry)
		{
			using (var mem = new MemoryStream())
			{
				entry.Extract(mem);
				return Encoding.UTF8.GetString(mem.ToArray());
			}
		}
	}
}
