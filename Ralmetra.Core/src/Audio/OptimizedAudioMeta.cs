/*
 * AudioMeta backed by a readable, seekable stream in the OptimizedMetaFile layout. The constructor
 * parses the header and loads the summary fields and the table of contents at once. Each file's
 * mapping is read only when GetAudioMeta asks for it, and is then kept in a small cache. The
 * inherited fileMeta list stays empty, so counts come from the file header. Store writes any
 * AudioMeta in this layout.
 */
namespace Ralmetra.Core.Audio
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public sealed class OptimizedAudioMeta : AudioMeta, IDisposable
	{
		readonly int cacheSize;
		readonly OptimizedMetaFile file;
		readonly Dictionary<int, AudioFileMeta> cache = new Dictionary<int, AudioFileMeta>(3);
		readonly List<int> cacheKeys = new List<int>(3);
		AudioTocItem[] _tocInternal;

		public override int AudioFileCount { get { return file.AudioFileCount; } }

		internal AudioTocItem[] TocInternal 
		{
			get { return _tocInternal; }
			set 
			{
				_tocInternal = value;

				if (_tocInternal == null)
					return;

				// Gives each entry its array position as Mp3Index, since that value is not stored.
				FillIndexes();
			}
		}

		void FillIndexes()
		{
			for (int i = 0; i < _tocInternal.Length; i++)
			{
				_tocInternal[i].Mp3Index = i;
			}
		}

		public override AudioTocItem[] Toc
		{
			get { return TocInternal; }
		}

		protected override AudioFileMeta GetAudioMeta(int index)
		{
			AudioFileMeta meta;

			if (cache.TryGetValue(index, out meta))
				return meta;

			meta = file.ReadMeta(index);
			meta.Context = this;

			// A cacheSize of 0 turns caching off, so every call reads from the stream.
			if (cacheSize == 0)
				return meta;

			if (cacheSize == cacheKeys.Count)
			{
				// When the cache is full, the cached index farthest from the requested one is
				// dropped: holding 2, 3 and 4 and asking for 9 evicts 2.
				var fileIdx = cacheKeys.OrderByDescending(c => Math.Abs(c - index)).First();
				cacheKeys.Remove(fileIdx);
				cache.Remove(fileIdx);
			}

			cacheKeys.Add(index);
			cache[index] = meta;

			return meta;
		}

		public OptimizedAudioMeta(Stream input, int cacheSize = 3)
		{
			if (input == null)
				throw new ArgumentNullException("input");

			if (!input.CanRead)
				throw new ArgumentException("readable stream is required", "input");

			if (!input.CanSeek)
				throw new ArgumentException("seekable stream is required", "input");

			if (cacheSize < 0)
				throw new ArgumentOutOfRangeException("cacheSize", cacheSize, "must not be negative");

			file = new OptimizedMetaFile(input);
			file.FillBasicData(this);
			this.cacheSize = cacheSize;
		}

		/// <summary>
		/// Disposing the reader also closes the input stream.
		/// </summary>
		public void Dispose()
		{
			file.Dispose();
		}

		public static void Store(AudioMeta meta, Stream output)
		{
			if (meta == null)
				throw new ArgumentNullException("meta");

			if (output == null)
				throw new ArgumentNullException("output");

			if (!output.CanWrite)
				throw new ArgumentException("expected writeable stream", "output");

			if (!output.CanSeek)
				throw new ArgumentException("expected seekable stream", "output");

			OptimizedMetaFile.Save(meta, output);
		}
	}
}
