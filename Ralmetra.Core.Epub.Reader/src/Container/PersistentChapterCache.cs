/*
 * Persists two per-chapter binary cache files next to the book. One is a parsed-chapter record:
 * body class and style, the table flag, stylesheet, image, link and script references, and
 * anchors. The other is a processed-chapter record: layout size, head and start HTML, a chunk
 * index, then each chunk's HTML. File names are a hash of a fixed prefix, the book version and the
 * chapter's zip path. The public read and write methods catch every exception, delete the file
 * involved and report false or null. Strings are stored as a 32-bit UTF-8 byte count followed by
 * the bytes, and readers must consume fields in exactly the order the writers emit them.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Ralmetra.Core.Epub.Reader.Container
{
	public class PersistentChapterCache
	{
		/// <summary>
		/// Wrapper handed to every Chapter and ProcessedChapter this class builds; it also supplies
		/// the pagination script length used as a buffer hint.
		/// </summary>
		readonly IChapterHtmlWrapper ctx;
		private readonly EpubContainer epub;
		private readonly IBookData issue;
		private readonly IMD5HashCalculator hash;
		private readonly ISimpleIO io;
		/// <summary>
		/// Both cache kinds use this extension; they differ only in the hashed key.
		/// </summary>
		public const string CACHE_FILE_SUFFIX = "lgm";
		/// <summary>
		/// PREFIX keys processed-chapter files and VERSION keys parsed-chapter files. Changing
		/// either, or the book's version, produces new file names, so files written under the old
		/// key are simply no longer found.
		/// </summary>
		const string PREFIX = "v8processed";
		const string VERSION = "v8";

		internal PersistentChapterCache(IChapterHtmlWrapper wrapper, EpubContainer epub, IBookData issue, IMD5HashCalculator md5Hash, ISimpleIO io)
		{
			// Instances reject a null book, so the null-book branches in the path helpers are
			// reached only through the static ClearChapterCache.
			if (issue == null) throw new ArgumentNullException(nameof(issue));
			this.epub = epub;
			this.issue = issue;
			this.hash = md5Hash;
			this.io = io;
			ctx = wrapper;
		}

		public bool ReadCachedChapter(Chapter c)
		{
			string path = null;
			try
			{
				path = GetChapterCachePath(c, issue, hash);
				// Fills c in place. Success means the stored zip path matched and every referenced
				// stylesheet, image, linked chapter and script was found in the container.
				DeserializeChapter(c, path, issue);
				return true;
			}
			catch (Exception)
			{
				// If computing the path threw, path is still null and nothing is deleted.
				// Otherwise the unreadable file is removed so it is not read again.
				this.DeleteIfExists(path);
				return false;
			}
		}

		public bool CacheChapter(Chapter c)
		{
			string path = null;
			try
			{
				path = GetChapterCachePath(c, issue, hash);
				// Anchor children pass false, so an existing file is not deleted before writing;
				// for every other chapter it is deleted first.
				SerializeChapter(c, path, issue, !c.IsAnchorChild);
				return true;
			}
			catch (Exception)
			{
				this.DeleteIfExists(path);
				return false;
			}
		}

		void DeleteIfExists(string path)
		{
			try
			{
				// Delete failures are swallowed because this runs inside another method's failure
				// handling.
				if (path != null && io.FileExists(path))
				{
					io.DeleteFile(path);
				}
			}
			catch
			{
			}
		}

		public bool IsChapterCached(Chapter c)
		{
			// Checks existence only; the contents are validated only when ReadCachedChapter reads
			// them.
			string path = GetChapterCachePath(c, issue, hash);
			return io.FileExists(path);
		}

		public ProcessedChapter ReadCachedProcessedChapter(Chapter c)
		{
			string path = null;
			try
			{
				path = GetProcessedChapterCachePath(c, issue, hash);
				try
				{
					// Returns null, and deletes nothing, when the file does not exist.
					return DeserializeProcessed(c, path, issue, false);
				}
				catch (IOException)
				{
					//error reading, attempt to wait a bit for eventual IO to finish, but with very small timeouts:
					Task.Delay(Math.Min(500, Math.Max(25, (int)(c.Size / 2048d)))).Wait();
					// The single retry waits Size/2048 milliseconds, truncated and clamped to
					// 25..500. A size of 409600 waits 200 ms, 10000 waits 25 ms and 2000000 waits
					// 500 ms. A second IOException falls to the outer handler.
					return DeserializeProcessed(c, path, issue, false);
				}
			}
			catch (Exception)
			{
				// Any other failure, a failed retry or a length mismatch deletes the file and
				// reports a cache miss.
				this.DeleteIfExists(path);
				return null;
			}
		}

		public bool CacheProcessedChapter(ProcessedChapter c)
		{
			string path = null;
			try
			{
				path = GetProcessedChapterCachePath(c.OriginalChapter, issue, hash);
				// For anchor children, an existing file that passes the check-only read is kept
				// and nothing is written, yet the method still returns true.
				SerializeProcessed(c, path, issue, !c.OriginalChapter.IsAnchorChild);
				return true;
			}
			catch (Exception)
			{
				this.DeleteIfExists(path);
				return false;
			}
		}

		public bool IsProcessedChapterCached(Chapter c)
		{
			string path = GetProcessedChapterCachePath(c, issue, hash);
			return io.FileExists(path);
		}

		public static void ClearChapterCache(Chapter c, IBookData issue, IMD5HashCalculator hash, ISimpleIO io)
		{
			try
			{
				// The processed file is deleted first. An exception there skips deletion of the
				// parsed file, and all errors are ignored.
				string path = GetProcessedChapterCachePath(c, issue, hash);
				DeleteFile(io, path);
				path = GetChapterCachePath(c, issue, hash);
				DeleteFile(io, path);
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch
			{
				//ignore errors
			}
		}

		static void DeleteFile(ISimpleIO io, string p)
		{
			if (io.FileExists(p))
			{
				io.DeleteFile(p);
			}
		}

		static string GetProcessedChapterCachePath(Chapter pc, IBookData issue, IMD5HashCalculator hash)
		{
			// Without a book, the version part is the fixed text "1" and the bare hashed name is
			// returned instead of a path beside the book.
			string version = issue != null ? issue.Version.ToString() : "1";
			// Hashing gives a fixed-form name for any zip path, and the different prefixes keep
			// the two kinds apart for the same chapter.
			string result = hash.GetHashString(PersistentChapterCache.PREFIX + version + pc.ZipPath) + "." + CACHE_FILE_SUFFIX;
			if (issue == null) return result;
			return issue.GetPathToFileInSameDir(result);
		}

		static string GetChapterCachePath(Chapter c, IBookData issue, IMD5HashCalculator hash)
		{
			// Without a book, the chapter's own ToString text is hashed in place of the version.
			string v = issue != null ? issue.Version.ToString() : c.ToString();
			string result = hash.GetHashString(VERSION + v + c.ZipPath) + "." + CACHE_FILE_SUFFIX;
			if (issue == null) return result;
			return issue.GetPathToFileInSameDir(result);
		}

		#region Chapter Serialization
		/// <summary>
		/// The read order must mirror SerializeChapter field by field. A missing file leaves res
		/// unchanged and throws, so ReadCachedChapter reports failure.
		/// </summary>
		void DeserializeChapter(Chapter res, string path, IBookData book)
		{
			if (!io.FileExists(path)) throw new PersistentCacheException("cache file not found: " + path);

			Stream stream = null;
			try
			{
				stream = book.OpenReadStream(path);
				using (var reader = new BinaryReader(new BufferedStream(stream)))
				{
					string zipPath = DeserializeString(reader);
					// The stored zip path guards against loading a file that belongs to another
					// chapter.
					if (zipPath != res.ZipPath) throw new PersistentCacheException("inconsistent cache: expected " + res.ZipPath + ", but got " + zipPath);
					res.BodyClass = DeserializeString(reader);
					res.BodyStyle = DeserializeString(reader);
					res.HasTables = reader.ReadBoolean();
					var c = reader.ReadInt32();
					for (int i = 0; i < c; i++)
					{
						string liP = DeserializeString(reader);
						ContentItem l = epub.GetContentItem(liP);
						if (l == null) throw new PersistentCacheException("failed to find css: " + liP);
						res.Css.Add(l);

					}

					c = reader.ReadInt32();
					for (int i = 0; i < c; i++)
					{
						// Each image record is the path, input position, original height and
						// original width, in the order SerializeChapter writes them.
						string lP = DeserializeString(reader);
						ContentItem l = epub.GetContentItem(lP);
						var data = new ImageData
						{
							InputPosition = reader.ReadInt32(),
							OriginalHeight = reader.ReadInt32(),
							OriginalWidth = reader.ReadInt32()
						};
						if (l == null) throw new PersistentCacheException("failed to find image: " + lP);
						data.Image = l;
						res.Images.Add(data);
					}

					c = reader.ReadInt32();
					for (int i = 0; i < c; i++)
					{
						string linkedP = DeserializeString(reader);
						IChapter l = epub.GetChapterByZipPath(linkedP);
						if (l == null) throw new PersistentCacheException("failed to find linked chapter: " + linkedP);
						// A linked chapter is added only once, even if the file lists it twice or
						// Links already holds it.
						if (!res.Links.Contains((Chapter)l))
						{
							res.Links.Add((Chapter)l);
						}
					}

					c = reader.ReadInt32();
					for (int i = 0; i < c; i++)
					{
						string scP = DeserializeString(reader);
						var l = epub.GetContentItem(scP);
						if (l == null) throw new PersistentCacheException("failed to find script: " + scP);
						res.Scripts.Add(l);
					}

					// anchors
					c = reader.ReadInt32();
					for (int i = 0; i < c; i++)
					{
						string id = DeserializeString(reader);
						int filePos = reader.ReadInt32();
						res.AddAnchor(id, filePos);
					}
				}
				// The parsed flags are set only after every field was read, so a read that throws
				// never marks the chapter as parsed.
				res.HeadIsParsed = true;
				res.ContentIsParsed = true;
				//update children with newly read properties:
				res.CopyParseInfoToAnchorChildren();
			}
			finally
			{
				stream?.Dispose();
			}
		}

		private void SerializeChapter(Chapter chapter, String path, IBookData book, bool forceOverwrite)
		{
			// With forceOverwrite the old file is removed first. Otherwise the old contents are
			// read into a throwaway Chapter and any read error is ignored.
			if (io.FileExists(path))
			{
				if (forceOverwrite)
				{
					DeleteFile(io, path);
				}
				else
				{
					try
					{
						var c = new Chapter(epub, chapter.SpineItem, ctx);
						this.DeserializeChapter(c, path, book);
					}
					// ReSharper disable once EmptyGeneralCatchClause
					catch
					{
					}
				}
				
			}

			Stream stream = null;
			try
			{
				stream = book.OpenWriteStream(path);
				using (var bw = new BinaryWriter(stream))
				{
					//very big price to pay: serialize chapter zip path as a sanity check to make sure we read stuff right
					SerializeString(bw, chapter.ZipPath);
					// Layout after the zip path: body class, body style, the table flag, then four
					// counted lists (stylesheet paths; image path plus three ints; linked zip
					// paths; script paths), and finally counted anchors as id plus file position.
					SerializeString(bw, chapter.BodyClass);
					SerializeString(bw, chapter.BodyStyle);
					bw.Write(chapter.HasTables);

					//next write css url
					bw.Write(chapter.Css.Count);
					foreach (var css in chapter.Css)
					{
						SerializeString(bw, css.ArchivePath);
					}

					//next write image urls
					bw.Write(chapter.Images.Count);
					foreach (var img in chapter.Images)
					{
						SerializeString(bw, img.Image.ArchivePath);
						bw.Write(img.InputPosition);
						bw.Write(img.OriginalHeight);
						bw.Write(img.OriginalWidth);
					}

					//write links
					bw.Write(chapter.Links.Count);
					foreach (var linked in chapter.Links)
					{
						SerializeString(bw, linked.ZipPath);
					}

					//write scripts
					bw.Write(chapter.Scripts.Count);
					foreach (var script in chapter.Scripts)
					{
						SerializeString(bw, script.ArchivePath);
					}

					var anchors = chapter.GetAnchors();
					bw.Write(anchors.Count);
					foreach (var anchor in anchors)
					{
						SerializeString(bw, anchor.Id);
						bw.Write(anchor.FilePosition);
					}
					// The stream is flushed, disposed and set to null here, so the finally block
					// disposes it only when an exception escaped earlier.
					stream.Flush();
					stream.Dispose();
					stream = null;
				}
			}
			finally
			{
				stream?.Dispose();
			}
		}
		#endregion

		#region ProcessedChapter Serialization

		private ProcessedChapter DeserializeProcessed(Chapter ch, string path, IBookData book, bool checkOnly)
		{
			// A missing file yields null rather than an exception.
			if (!io.FileExists(path)) return null;

			Stream stream = null;
			try
			{
				stream = book.OpenReadStream(path);

				// The wrapper's pagination script length becomes the new chapter's buffer size
				// hint.
				var processed = new ProcessedChapter(ctx, ch, ctx.PaginationScriptsLen);
				using (var reader = new BinaryReader(new BufferedStream(stream)))
				{
					//this is for internal consistency:
					var origWidth = reader.ReadInt32();
					var origHeight = reader.ReadInt32();
					// The stored width and height become the processed dimensions, which
					// SerializeProcessed compares against while writing.
					processed.UpdateProcessedDimensions(origWidth,origHeight);

					processed.InlinedHeadContent = DeserializeString(reader);
					processed.ChapterHtmlStart = DeserializeString(reader);
					processed.UniqueCssClassName = DeserializeString(reader);
					processed.WordCount = reader.ReadInt32();
					processed.UsesSoftHyphenation = reader.ReadBoolean();

					var chunkCount = reader.ReadInt32();
					var bodyStart = 0;
					var afterBodyOffset = 0;
					var wordCountOffset = 0;
					for (int i = 0; i < chunkCount; i++)
					{
						// Each index entry is 32 bytes holding eight ints: image pages, inlined
						// image length, offset in chapter, length, serialized HTML length,
						// absolute file position of that HTML, table count and word count. Despite
						// their names, bodyStart receives the fifth int and afterBodyOffset the
						// sixth.
						int imgPageCount = reader.ReadInt32(),
							inlinedImgLength = reader.ReadInt32(),
							offset = reader.ReadInt32(),
							len = reader.ReadInt32();
						bodyStart = reader.ReadInt32();
						afterBodyOffset = reader.ReadInt32();
						int tableCount = reader.ReadInt32();
						int wordCount = reader.ReadInt32();
						// With checkOnly, the index is read and verified but no chunks are
						// created; the result is non-null and carries header fields only.
						if (!checkOnly)
						{
							// Chunks receive the file path, the book and the file position of
							// their HTML rather than the HTML text; the strings after the index
							// are not read here.
							var c = new PersistedChapterChunk(
								offset,
								inlinedImgLength,
								imgPageCount,
								afterBodyOffset,
								len,
								path,
								book,
								wordCount,
								this)
							{
								TableCount = tableCount,
								WordCountOffset = wordCountOffset
							};
							// WordCountOffset is the total word count of all earlier chunks:
							// counts of 100 and 250 give offsets 0 and 100.
							wordCountOffset += wordCount;
							processed.AddChunk(c);
						}
					}
					// The last chunk's HTML position plus its serialized length must equal the
					// file length, which catches truncated or extended files. With zero chunks
					// both values stay 0.
					if (reader.BaseStream.Length != bodyStart + afterBodyOffset) throw new PersistentCacheException("file is corrupted");
				}
				return processed;
			}
			finally
			{
				if (stream != null) stream.Dispose();
			}
		}

		private void SerializeProcessed(ProcessedChapter chapter, String path, IBookData book, bool forceOverwrite)
		{
			//first do some magic of overwriting stuff:
			if (io.FileExists(path))
			{
				if (forceOverwrite)
				{
					DeleteFile(io, path);
				}
				else
				{
					try
					{
						// A file that still passes the check-only read is kept and nothing is
						// written.
						if (DeserializeProcessed(chapter.OriginalChapter, path, book, true) != null) return;
						//else: continue with overwriting everything
					}
					catch
					{
					}
				}
			}

			// The dimensions are captured before writing so that a reprocess during the write can
			// be detected below.
			int w = chapter.ProcessedWidth,
				h = chapter.ProcessedHeight;
			Stream stream = null;
			try
			{
				stream = book.OpenWriteStream(path);
				using (var bs = new BufferedStream(stream))
				{
					using (var bw = new BinaryWriter(bs))
					{
						bw.Write(w);
						bw.Write(h);
						//serialize inlined content, if any:
						int offset = this.GetSerializedStringLen(chapter.InlinedHeadContent);
						SerializeString(bw, chapter.InlinedHeadContent);
						offset += this.GetSerializedStringLen(chapter.ChapterHtmlStart);
						SerializeString(bw, chapter.ChapterHtmlStart);
						offset += this.GetSerializedStringLen(chapter.UniqueCssClassName);
						SerializeString(bw, chapter.UniqueCssClassName);
						bw.Write(chapter.WordCount);
						bw.Write(chapter.UsesSoftHyphenation);

						//write chunk index, we know how many chunks are there
						var chunks = chapter.GetChunks();
						bw.Write(chunks.Length);
						var htmlBodyOffset = 0;
						// The fixed fields after the strings are width, height, word count and
						// chunk count (4 bytes each) plus the 1-byte hyphenation flag, 17 bytes in
						// all; each index entry takes 32. For example, strings of 100, 50 and 0
						// UTF-8 bytes take 104+54+4=162, so with two chunks the first HTML starts
						// at 162+17+64=243.
						var bodyStart = offset + 17 + chunks.Length * 32;

						for (int i = 0; i < chunks.Length; i++)
						{
							var c = chunks[i];
							bw.Write(c.ImagePageCount);
							bw.Write(c.InlinedImageLength);
							bw.Write(c.OffsetInChapter);
							bw.Write(c.Length);
							int htmlLen = GetSerializedStringLen(c.Html);
							bw.Write(htmlLen);
							bw.Write(bodyStart + htmlBodyOffset);
							bw.Write(c.TableCount);
							bw.Write(c.WordCount);
							htmlBodyOffset += htmlLen;
							// If the chapter is invalidated or resized while the index is being
							// written, this exception makes CacheProcessedChapter delete the
							// partial file.
							if (chapter.IsInvalidated || w != chapter.ProcessedWidth || h != chapter.ProcessedHeight)
							{
								throw new PersistentCacheException("chapter reprocessed while being persisted");
							}
						}
						//write the serialized chunks (which we know already, since we did them in the loop above, can transform to bytes directly intentionally, so width/height wont change in the meatime
						for (int i = 0; i < chunks.Length; i++)
						{
							SerializeString(bw, chunks[i].Html);
						}

						bs.Flush();
						stream.Flush();
						stream.Dispose();
						stream = null;
					}
				}
			}
			finally
			{
				if (stream != null) stream.Dispose();
			}
		}

		private int GetSerializedStringLen(string s)
		{
			// Null and empty strings both take just the 4-byte length prefix, matching
			// SerializeString, which writes length 0 for both.
			if (string.IsNullOrEmpty(s)) return 4;
			return System.Text.Encoding.UTF8.GetByteCount(s) + 4;
		}

		private void SerializeString(BinaryWriter bw, string s)
		{
			var bytes = s != null ? System.Text.Encoding.UTF8.GetByteCount(s) : 0;
			bw.Write(bytes);
			if (bytes > 0) bw.Write(System.Text.Encoding.UTF8.GetBytes(s));
		}

		private string DeserializeString(BinaryReader br)
		{
			// A length of 0 reads back as null, so an empty string that was written returns as
			// null, not as empty.
			int len = br.ReadInt32();
			if (len > 0)
			{
				byte[] bytes = br.ReadBytes(len);
				return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			}
			return null;
		}
		#endregion
	}
}
