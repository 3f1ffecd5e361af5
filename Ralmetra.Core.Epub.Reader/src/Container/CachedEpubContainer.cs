/*
 * Caches the parsed EpubStructure of a book in a binary file next to the book and reuses it on
 * later loads. LoadEpub first asks TryGetCachedChapter for a cached copy. On a miss, it parses
 * through the base container and CacheEpubStructure writes the result to the same path. The file
 * name is a hash of a cache version, the book's version and its file name, so a new book version
 * gets a new cache file.
 */
using System;
using System.IO;
using Ralmetra.Core.Epub.Reader.Container;
using Daltevan.Storage;

namespace Ralmetra.Core.Epub.Reader.Container
{
	public class CachedEpubContainer: EpubContainer
	{
		private readonly ISimpleIO io;
		private readonly IMD5HashCalculator hash;

		private const string CACHE_VERSION = "1";
		private const string CACHE_PREFIX = "-structure-cache-";


		public CachedEpubContainer(IBookData issue, IMD5HashCalculator hash, ISimpleIO io):
			this (issue, PageEstimation.Consts, hash, io, true)
		{
		}


		public CachedEpubContainer(IBookData issue, PageEstimation estimation, IMD5HashCalculator hash, ISimpleIO io):
			this (issue, estimation, hash, io, true)
		{
		}


		/// <summary>
		/// With startLoadNow false, only the fields are set: the archive is not opened and
		/// LoadContainer is not run, so both are left to the caller.
		/// </summary>
		protected CachedEpubContainer(IBookData issue, PageEstimation estimation, IMD5HashCalculator hash, ISimpleIO io, bool startLoadNow)
		{
			if (issue == null)
			{
				throw new ArgumentNullException(nameof(issue));
			}

			if (hash == null)
			{
				throw new ArgumentNullException(nameof(hash));
			}

			if (io == null)
			{
				throw new ArgumentException(nameof(io));
			}

			Issue = issue;
			this.hash = hash;
			this.io = io;

			if (!startLoadNow)
			{
				return;
			}

			ZipFs = issue.OpenZip();
			LoadContainer(estimation);
		}

		private string GetStructureCachePath(IStorageContainer zip)
		 {
			var version = Issue != null ? Issue.Version.ToString() : Issue.FileName;
			
			// Example: version 3 and file name b.epub hash the string 1-structure-cache-3b.epub,
			// and .lgm is appended to the hash.
			var file_path = hash.GetHashString(CACHE_VERSION + CACHE_PREFIX + version + Issue.FileName) + ".lgm";
			
			if (Issue == null)
			{
				return file_path;
			}

			return Issue.GetPathToFileInSameDir(file_path);
		}

		protected EpubStructure TryGetCachedChapter(IStorageContainer zip, out string path)
		{
			EpubStructure result = null;

			path = GetStructureCachePath(zip);
			try
			{
				if(io.FileExists(path))
				{
					using (var base_stream = Issue.OpenReadStream(path))
					using (var stream = new BufferedStream(base_stream))
					using (var reader = new BinaryReader(stream))
					{
						result = new EpubStructure(reader, zip);
					}
				}
			}
			catch(Exception)
			{
				// A cache file that fails to open or deserialize is deleted and null is returned,
				// so LoadEpub parses the book again and rewrites the cache.
				result = null;
				io.DeleteFile(path);
			}

			return result;
		}

		protected void CacheEpubStructure(EpubStructure result, string path)
		{
			try
			{
				using (var base_stream = Issue.OpenWriteStream(path))
				using (var stream = new BufferedStream(base_stream))
				using (var writter = new BinaryWriter(stream))
				{
					result.Serialize(writter);
					stream.Flush();
				}
			}
			catch(Exception)
			{
				// A failed write deletes the partly written file, so a later TryGetCachedChapter
				// does not find it.
				io.DeleteFile(path);
			}
		}

		#region EpubContainer implementation

		protected override EpubStructure LoadEpub(IStorageContainer zipFs, Action<string> warnHandler)
		{
			string path = null;
			EpubStructure result = TryGetCachedChapter(zipFs, out path);

			if(result != null)
			{
				result.OnParserWarning += warnHandler;
				return result;
			}

			// On a miss, path still holds the cache location, because TryGetCachedChapter sets it
			// before it tries to read.
			result = base.LoadEpub(zipFs, warnHandler);
			
			CacheEpubStructure(result, path);
	
			return result;
		}

		#endregion
	}
}
