using System;
using System.IO;
using System.Linq;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.IO
{
	/// <summary>
	/// A document version whose folder holds more than one EPUB file.
	/// </summary>
	public class MultipleEpubsException : Exception
	{
		public MultipleEpubsException(string[] epubNames)
			: base(epubNames.Length + " epub files")
		{
			EpubNames = epubNames;
		}

		public string[] EpubNames { get; private set; }
	}

	/// <summary>
	/// Files of downloaded documents: each version has its folder (its FileName) in the document
	/// folder.
	/// </summary>
	public static class Docs
	{
		/// <summary>
		/// The name of the version's EPUB file; several throw MultipleEpubsException with all names.
		/// </summary>
		public static string getEpubFileName(VersionInfo ver)
		{
			string dir = FileWorker.combinePaths(Config.Instance.DocumentFolder, ver.FileName);
			string[] names = Directory.GetFiles(dir, "*.epub").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
			if (names.Length == 0)
				throw new FileNotFoundException("no epub file in " + dir);
			if (names.Length > 1)
				throw new MultipleEpubsException(names);
			return names[0];
		}
	}
}
