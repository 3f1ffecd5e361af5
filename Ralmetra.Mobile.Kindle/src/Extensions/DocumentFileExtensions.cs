using System;
using System.IO;
using AndroidX.DocumentFile.Provider;
using Optional;

namespace Ralmetra.Mobile.Kindle.Extensions
{
	/// <summary>
	/// Reading-stats helpers for the reader's documents: the ".mbs" and ".mbp" files hold the last
	/// read location.
	/// </summary>
	public static class DocumentFileExtensions
	{
		private const string MbsStatsExtension = ".mbs";
		private const string MbpStatsExtension = ".mbp";

		/// <summary>The extension with its dot, e.g. ".mbs"; empty when the name has none.</summary>
		public static string GetExtensionName(this DocumentFile documentFile) =>
			Path.GetExtension(documentFile.Name ?? string.Empty);

		public static bool IsReadingStatsFile(this DocumentFile documentFile)
		{
			if (!documentFile.IsFile)
			{
				return false;
			}

			var extension = documentFile.GetExtensionName();
			return string.Equals(extension, MbsStatsExtension, StringComparison.Ordinal)
				|| string.Equals(extension, MbpStatsExtension, StringComparison.Ordinal);
		}

		/// <summary>Milliseconds since the epoch; None when the provider gives no date (0).</summary>
		public static Option<long> GetLastModifiedDate(this DocumentFile documentFile)
		{
			var lastModified = documentFile.LastModified();
			return lastModified > 0 ? Option.Some(lastModified) : Option.None<long>();
		}
	}
}
