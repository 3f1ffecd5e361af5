/*
 * A chapter chunk whose HTML stays in a processed-chapter cache file until it is first read.
 * Length returns the stored length without loading, and the Html getter loads the text on demand.
 */
using Ralmetra.Core.Epub.Reader.HtmlWrapper;
using Ralmetra.Core.Epub.Reader.PageEstimator;
#pragma warning disable 1591

namespace Ralmetra.Core.Epub.Reader.Container {
	using System;
	using System.Text;
	using System.IO;

	public class PersistedChapterChunk : ProcessedChapterChunk {
		private int htmlLen;
		private int streamOffset;
		private string path;

		public override int Length {
			get { return htmlLen; }
		}

		public override string Html {
			get {
				if(base.Html == null) {
					LoadHtml();
				}
				return base.Html;
			}
			internal set { base.Html = value; }
		}

		internal bool HtmlIsLoaded {
			get { return base.Html != null; }
		}

		IBookData book;
		PersistentChapterCache cache;

		internal PersistedChapterChunk(int offset, int imageLen, float imagePages,
			int streamOffset, int len, string path, IBookData book, int wc, PersistentChapterCache cache)
			: base(offset, imageLen, imagePages, wc) {
			this.streamOffset = streamOffset;
			this.path = path;
			this.htmlLen = len;
			this.cache = cache;
			this.book = book;
		}

		/// <summary>
		/// Locks the owning cache, so loads of chunks that share a cache run one at a time.
		/// streamOffset points at a length-prefixed UTF-8 string written by SerializeString. A zero
		/// length yields an empty string, which HtmlIsLoaded treats as loaded.
		/// </summary>
		internal void LoadHtml() {
			lock(cache) {
				if(!string.IsNullOrEmpty(base.Html)) {
					return;
				}
				using(var s = book.OpenReadStream(path)) {
					s.Seek(streamOffset, SeekOrigin.Begin);
					using(var r = new BinaryReader(s)) {
						var len = r.ReadInt32();
						if(len == 0) {
							base.Html = string.Empty;
							return;
						}
						var bytes = r.ReadBytes(len);
						base.Html = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
					}
				}
			}
		}
	}

	public class PersistentCacheException : Exception {
		internal PersistentCacheException(string msg) : base(msg) { }
	}
}
