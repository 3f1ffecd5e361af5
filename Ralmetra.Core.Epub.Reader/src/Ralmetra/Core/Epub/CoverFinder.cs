/*
 * Picks a cover image for an EPUB from its declared cover item, its spine documents or, failing
 * those, its archive's image entries. FindCover tries these sources in that order: the declared
 * cover if it is itself an image, the first image its markup references, the first image any spine
 * document references in reading order, and then the archive's entries. FindCoverHtml consults
 * only the declared cover. Extensions added through AddForbiddenImageType exclude candidates in
 * both markup scanning and archive scanning, so they should be added before searching.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Ionic.Zip;

namespace Ralmetra.Core.Epub {
	public class CoverFinder {
		private readonly EpubStructure			epub;
		private readonly ZipFile				zip;
		/// <summary>
		/// Ionic.Zip selection expression that picks archive entries by these four file extensions.
		/// </summary>
		private const string					IMAGE_SELECTOR = "name = *.jpg OR name = *.jpeg OR name = *.bmp OR name = *.png";
		/// <summary>
		/// Compared with EndsWith against raw paths, so an extension matches only with the same
		/// case.
		/// </summary>
		private readonly List<string>			forbidden = new List<string>();

		/// <summary>
		/// The named group "source" captures the quoted attribute value of an img tag.
		/// </summary>
		private static readonly Regex			imgTagRegex = new Regex("<\\s*img.+src\\s*=\\s*('|\")(?<source>[^'\"]+)('|\").*>");
		/// <summary>
		/// Because any text may precede href, this matches both plain href and prefixed forms such
		/// as xlink:href on SVG image elements.
		/// </summary>
		private static readonly Regex			svgTagRegex = new Regex("<\\s*image.+:?href\\s*=\\s*('|\")(?<source>[^'\"]+)('|\").*>");

		public CoverFinder(EpubStructure epub, ZipFile zip) {
			this.epub = epub;
			this.zip = zip;
		}

		/// <summary>
		/// Adding an extension that is already listed does nothing.
		/// </summary>
		public void AddForbiddenImageType(string extension) {
			if (!forbidden.Contains(extension)) {
				forbidden.Add(extension);
			}
		}

		/// <summary>
		/// When the declared cover is an image, it goes out through coverImage and the method
		/// returns null. When it is markup, the markup is returned and coverImage holds its first
		/// image, which may be null. With no declared cover, both are null.
		/// </summary>
		public ContentItem FindCoverHtml(out ContentItem coverImage) {
			coverImage = null;
			if (epub.Cover != null) {
				if (epub.Cover.MediaType != null && epub.Cover.MediaType.StartsWith("image")) {
					coverImage = epub.Cover;
					return null;
				}

				coverImage = GetFirstImageFromFile(epub.Cover);
				return epub.Cover;

			}
			return null;
		}

		public ContentItem FindCover() {
			ContentItem coverImage = null;
			if (epub.Cover != null) {
				if (epub.Cover.MediaType != null && epub.Cover.MediaType.StartsWith("image")) {
					return epub.Cover;
				}
				coverImage = GetFirstImageFromFile(epub.Cover);
				if (coverImage != null) {
					return coverImage;
				}
			}

			coverImage = GetFirstDisplayedImage();
			if (coverImage != null) {
				return coverImage;
			}

			ContentItem maxItem = null;
			long maxSize = 0;

			IEnumerable<ZipEntry> images = zip.SelectEntries(IMAGE_SELECTOR);
			foreach (ZipEntry ze in images) {
				bool isForbidden = false;
				foreach (string extension in forbidden) {
					if (ze.FileName.EndsWith(extension)) {
						isForbidden = true;
						break;
					}
				}

				if (isForbidden) {
					continue;
				}

				ContentItem item = epub.FindByRelativePath( string.Empty, ze.FileName );
				if (item != null) {
					// Lower-casing makes the name test case-insensitive, and the first such entry
					// in enumeration order wins even over larger images.
					if (ze.FileName.ToLower().Contains("cover")) {
						return item;
					}

					// The comparison is strict, so ties keep the earlier entry: sizes 40000 then
					// 120000 leave the 120000-byte image.
					if (maxItem == null || maxSize < ze.UncompressedSize) {
						maxItem = item;
						maxSize = ze.UncompressedSize;
					}
				}
			}
			return maxItem;
		}

		private ContentItem GetFirstDisplayedImage() {
			foreach (ContentItem item in epub.GetSpine()) {
				ContentItem img = GetFirstImageFromFile(item);
				if (img != null) {
					return img;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads the whole entry as text and tries img tags before SVG image elements. Any
		/// exception while opening or reading yields null.
		/// </summary>
		private ContentItem GetFirstImageFromFile(ContentItem item) {
			var path = item.ArchivePath;
			try {
			   
				using (var s = new StreamReader( zip[path].OpenReader() )) {
					string content = s.ReadToEnd();
				
					var found = GetImageContentFromHtml( imgTagRegex, item, content );
					if (found != null) {
						return found;
					}

					return GetImageContentFromHtml( svgTagRegex, item, content );
				}

			} catch {
			}

			return null;
		}

		private ContentItem GetImageContentFromHtml( Regex rgx, ContentItem item, string html ) {
			if (!rgx.IsMatch(html)) {
				return null;
			}

			var start = 0;
			try {
				while (start < html.Length) {
					Match match = rgx.Match( html, start );
					// Once no further match exists, Match returns an empty, unsuccessful match,
					// which ends the scan.
					if (match.Length == 0) {
						break;
					}
					string coverPath = match.Groups["source"].Value;

					foreach (string extension in forbidden) {
						if (coverPath.EndsWith( extension )) {
							coverPath = null;
							break;
						}
					}

					if (!string.IsNullOrEmpty( coverPath )) {
						// The reference is resolved against the markup's own archive path. An
						// unresolved reference is skipped and the scan continues.
						ContentItem ci = epub.FindByRelativePath( item.ArchivePath, coverPath );
						if (ci != null) {
							return ci;
						}
					}

					// The next search starts right after this match: Index 100 with Length 40
					// resumes at 140.
					start = match.Index + match.Length;
				}
			} catch {}

			return null;
		}
	}
}
