/*
 * Finds a book's cover image inside the archive. FindCover tries these sources in order. First it
 * tries the declared cover item, used directly if its media type begins with "image", otherwise
 * the first image its HTML references. Next comes the first image referenced by any spine file.
 * Last, it scans every image file in the archive and prefers one whose path contains "cover", else
 * the largest. Each found path is resolved against the referencing file and looked up in the
 * manifest; if it is absent there but exists in the zip, a ContentItem is built for it. Extensions
 * passed to AddForbiddenImageType are skipped in HTML references and in the archive scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;using Ralmetra.Core.Epub.Reader;using Ralmetra.Core.Epub.Reader.Container;
using System.IO;
using Daltevan.Storage;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class ZipCoverFinder : ICoverFinder
    {
        /// <summary>
        /// Matched against the lowercased extension of each archive file during the final scan in
        /// FindCover.
        /// </summary>
        private static readonly string[] ImageExtensions = { "jpg", "jpeg", "bmp", "png" };
        /// <summary>
        /// Captures the quoted src of an img tag in the "source" group. Because . does not cross
        /// newlines and .+ is greedy, a line holding several img tags yields the last src on that
        /// line.
        /// </summary>
        private static readonly Regex imgTagRegex = new Regex("<\\s*img.+src\\s*=\\s*('|\")(?<source>[^'\"]+)('|\").*>");
        /// <summary>
        /// Same pattern for svg image elements; the .+ before :?href lets prefixed forms such as
        /// xlink:href match.
        /// </summary>
        private static readonly Regex svgTagRegex = new Regex("<\\s*image.+:?href\\s*=\\s*('|\")(?<source>[^'\"]+)('|\").*>");

        private readonly ContentItem[] spine;
        private readonly ContentItem[] manifest;
        private readonly ContentItem cover;
        private readonly IStorageContainer zip;

        /// <summary>
        /// Suffixes compared with a case-sensitive EndsWith. An entry such as "png" excludes any
        /// path ending in those letters, whether or not a dot comes before them.
        /// </summary>
        private readonly List<String> forbidden = new List<string>();

        public ZipCoverFinder(ContentItem[] spine, ContentItem[] manifest, ContentItem cover, IStorageContainer zip)
        {
            this.spine = spine;
            this.manifest = manifest;
            this.cover = cover;
            this.zip = zip;
        }
        public void AddForbiddenImageType(string extension)
        {
            if (!forbidden.Contains(extension))
            {
                forbidden.Add(extension);
            }
        }

        /// <summary>
        /// Looks only at the declared cover. It returns null with coverImage set when the cover is
        /// itself an image (a null MediaType counts as non-image). It returns the cover item, with
        /// its first referenced image in coverImage, when the cover is HTML. With no declared
        /// cover, both come back null.
        /// </summary>
        public ContentItem FindCoverHtml(out ContentItem coverImage)
        {
            coverImage = null;

            if (cover != null)
            {
                if (cover.MediaType != null && cover.MediaType.StartsWith("image"))
                {
                    coverImage = cover;
                    return null;
                }
                else
                {
                    coverImage = GetFirstImageFromFile(cover);
                    return cover;
                }
            }
            return null;
        }

        public ContentItem FindCover()
        {
            ContentItem result = null;

            if (cover != null)
            {
                if (cover.MediaType != null && cover.MediaType.StartsWith("image"))
                {
                    return cover;
                }
                else
                {
                    result = GetFirstImageFromFile(cover);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            result = GetFirstDisplayedImage();
            if (result != null)
            {
                return result;
            }

            // Final fallback over every file in the archive whose extension is in ImageExtensions.
            List<IStorageFile> allFiles = zip.ListFiles("").Where(f => Array.IndexOf(ImageExtensions, f.Extension.ToLower()) > -1).ToList();
            long foundSize = 0;
            foreach (IStorageFile file in allFiles)
            {
                // This local shadows the field; the loop below reads the field through
                // this.forbidden.
                bool forbidden = false;
                foreach(string ext in this.forbidden)
                {
                    if(file.Path.EndsWith(ext))
                    {
                        forbidden = true;
                        break;
                    }
                }
                if (!forbidden)
                {
                    // With an empty base, GetAbsolutePath keeps the path as is, apart from turning
                    // backslashes into '/'.
                    ContentItem item = FindByRelativePath(String.Empty, file.Path);
                    if (item != null)
                    {
                        // A name containing "cover" in any case wins at once, whatever its size.
                        if (file.Path.ToLower().Contains("cover"))
                        {
                            return item;
                        }
                        else if (result == null || foundSize < file.Size)
                        {
                            // Only a strictly larger file replaces the choice, so ties keep the
                            // earlier one. Example: a.jpg of 10 KB, then b.png of 40 KB, gives
                            // b.png.
                            result = item;
                            foundSize = file.Size;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the spine in reading order and returns the first image any file references.
        /// </summary>
        private ContentItem GetFirstDisplayedImage()
        {
            foreach (ContentItem item in spine)
            {
                ContentItem found = GetFirstImageFromFile(item);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private ContentItem GetFirstImageFromFile(ContentItem item)
        {
            String href = item.ArchivePath;

            // Any exception while opening, reading or matching is swallowed and gives null, so one
            // unreadable entry does not stop the search.
            try
            {
                using (StreamReader sr = new StreamReader(zip.GetFile(href).OpenRead()))
                {
                    String html = sr.ReadToEnd();

                    // img tags take precedence over svg image elements in the same file, even if
                    // the svg comes first.
                    ContentItem result = GetImageContentFromHtml(imgTagRegex, item, html);
                    if (result != null)
                    {
                        return result;
                    }

                    result = GetImageContentFromHtml(svgTagRegex, item, html);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        private ContentItem GetImageContentFromHtml(Regex rgx, ContentItem item, string html)
        {
            if (!rgx.IsMatch(html))
            {
                return null;
            }

            int pos = 0;
            try
            {
                while (pos < html.Length)
                {
                    // A failed match has Length 0, which ends the loop.
                    Match match = rgx.Match(html, pos);
                    if (match.Length == 0)
                    {
                        break;
                    }
                    string src = match.Groups["source"].Value;
                    foreach (string ext in forbidden)
                    {
                        if (src.EndsWith(ext))
                        {
                            src = null;
                            break;
                        }
                    }
                    if (!String.IsNullOrEmpty(src))
                    {
                        // src is resolved relative to the HTML file's own archive path.
                        ContentItem cont = FindByRelativePath(item.ArchivePath, src);
                        if (cont != null)
                        {
                            return cont;
                        }
                    }
                    // The pattern needs at least "<img" to match, so each match has a nonzero
                    // length and the next search always moves forward.
                    pos = match.Index + match.Length;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Tries an exact ArchivePath match in the manifest. Otherwise, when the zip has the file,
        /// it builds an item with media type "unknown", the archive size, and the resolved path as
        /// Href, Id and ArchivePath.
        /// </summary>
        private ContentItem FindByRelativePath(string src, string relative)
        {
            string abs = GetAbsolutePath(src, relative);
            ContentItem result = manifest.FirstOrDefault(m => m.ArchivePath == abs);

            IStorageFile file;
            if (result == null && (file = zip.GetFile(abs)) != null)
            {
                result = new ContentItem() { Href = abs, Id = abs, MediaType = "unknown", Size = file.Size, ArchivePath = abs };
            }
            return result;
        }

        /// <summary>
        /// Resolves path against the directory of top. Example: top "OEBPS/text/ch1.xhtml" with
        /// path "../img/c.jpg" gives dir "OEBPS/text". Stripping "../" moves dir to "OEBPS", and
        /// the result is "OEBPS/img/c.jpg". An empty top or "/" leaves the path as is.
        /// </summary>
        private string GetAbsolutePath(string top, string path)
        {
            string res = null;
            if (String.IsNullOrEmpty(top) || top == "/")
            {
                res = path;
            }
            else
            {
                string dir = Path.GetDirectoryName(top);

                while (path.StartsWith("."))
                {
                    if (path.StartsWith("./") || path.StartsWith(@".\"))
                    {
                        path = path.Substring(2);
                    }
                    else if (path.StartsWith("../") || path.StartsWith(@"..\"))
                    {
                        path = path.Substring(3);
                        // Without this trim, GetDirectoryName of "a/b/" gives "a/b" rather than
                        // going up to "a".
                        if (dir.EndsWith("\\") || dir.EndsWith("/"))
                        {
                            dir = dir.Substring(0, dir.Length - 1);
                        }
                        dir = Path.GetDirectoryName(dir);
                    }
                    else
                    {
                        // Any other leading dot is dropped one character at a time, so "..x"
                        // becomes "x".
                        path = path.Substring(1);
                    }
                }
                res = Path.Combine(dir, path);
            }
            // Path.Combine and GetDirectoryName may use '\\' on some platforms; this gives '/'
            // separators for the manifest comparison.
            res = res.Replace('\\', '/');

            return res;
        }
    }
}
