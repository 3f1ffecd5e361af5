/*
 * Picks a cover image for an EPUB by trying weaker sources in turn. It starts with the declared
 * cover item, used directly when its media type is an image, or through the first image that
 * document references. It then takes the first image found while walking the spine in reading
 * order, and last scans the archive's image files. Image references are pulled from markup with
 * two regular expressions and resolved through the EpubStructure, so only paths that map to a
 * known content item are returned.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using Ralmetra.Core.Epub.Reader.Container;
using System.Text.RegularExpressions;
using System.IO;

namespace Ralmetra.Core.Epub
{
    public class CoverFinder
    {
        /// <summary>
        /// Captures an img tag's src value in the source group; the second pattern does the same
        /// for an SVG image element's href or prefixed href such as xlink:href. The patterns are
        /// built without RegexOptions.Singleline, so the dot does not cross line breaks and a tag's
        /// start and its attribute must sit on one line.
        /// </summary>
        private static readonly Regex imgTagRegex = new Regex("<\\s*img.+src\\s*=\\s*('|\")(?<source>[^'\"]+)('|\").*>");
        private static readonly Regex svgTagRegex = new Regex("<\\s*image.+:?href\\s*=\\s*('|\")(?<source>[^'\"]+)('|\").*>");

        private readonly EpubStructure epub;
        private readonly ZipFile zip;
        /// <summary>
        /// Path suffixes to skip: a candidate whose name or src ends with any entry is never
        /// returned.
        /// </summary>
        private readonly List<string> forbidden = new List<string>();
        
        public CoverFinder(EpubStructure epub, ZipFile zip)
        {
            this.epub = epub;
            this.zip = zip;
        }
        
        /// <summary>
        /// Splits the declared cover into markup and picture. An image cover comes back through
        /// coverImage with a null return. A document cover is returned, and coverImage holds its
        /// first resolvable image or null. With no declared cover, both results are null.
        /// </summary>
        public ContentItem FindCoverHtml(out ContentItem coverImage)
        {
            coverImage = null;
            if (epub.Cover != null)
            {
                if (epub.Cover.MediaType != null && epub.Cover.MediaType.StartsWith("image"))
                {
                    coverImage = epub.Cover;
                    return null;
                }
                coverImage = GetFirstImageFromFile(epub.Cover);
                return epub.Cover;
            }

            return null;
        }
        
        public ContentItem FindCover()
        {
            var result = default(ContentItem);
            
            if (epub.Cover != null)
            {
                if (epub.Cover.MediaType != null && epub.Cover.MediaType.StartsWith("image"))
                {
                    return epub.Cover;
                }
                
                result = GetFirstImageFromFile(epub.Cover);
                if (result != null)
                {
                    return result;
                }                
            }
            
            result = GetFirstDisplayedImage();
            if (result != null)
            {
                return result;
            }
            
            // Last resort: the jpg, jpeg, bmp and png entries in the archive, chosen by DotNetZip
            // name criteria.
            var files = zip.SelectEntries("name = *.jpg OR name = *.jpeg OR name = *.bmp OR name = *.png");
            
            long resultSize = 0;
            foreach (var file in files)
            {
                var inForbidden = false;
                foreach (var s in forbidden)
                {
                    if (file.FileName.EndsWith(s))
                    {
                        inForbidden = true;
                        break;
                    }
                }
                if (!inForbidden)
                {
                    // Entry names are resolved against an empty base path, and entries that have
                    // no matching content item are ignored.
                    var item = epub.FindByRelativePath(string.Empty, file.FileName);
                    if (item != null)
                    {
                        // A resolvable entry whose name contains cover in any letter case wins at
                        // once. Otherwise the largest uncompressed entry is kept, so between
                        // images of 40 000 and 120 000 bytes the second is returned.
                        if (file.FileName.ToLower().Contains("cover"))
                        {
                            return item;
                        }
                        else if (result == null || resultSize < file.UncompressedSize)
                        {
                            result = item;
                            resultSize = file.UncompressedSize;
                        }
                    }
                }
            }
            
            return result;
        }
        
        private ContentItem GetFirstDisplayedImage()
        {
            foreach (var spineItem in epub.GetSpine())
            {
                var res = GetFirstImageFromFile(spineItem);
                if (res != null)
                {
                    return res;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Reads the whole document and tries img tags before SVG image elements. Any exception
        /// while opening or reading the entry is swallowed, which yields null.
        /// </summary>
        private ContentItem GetFirstImageFromFile(ContentItem item)
        {
            var path = item.ZipPath;
            try
            {
                using (StreamReader reader = new StreamReader(zip[path].OpenReader()))
                {
                    var str = reader.ReadToEnd();
                    var result = GetImageContentFromHtml(imgTagRegex, item, str);
                    if (result != null)
                        return result;
                    return GetImageContentFromHtml(svgTagRegex, item, str);
                }
            }
            catch
            {
            }
            return null;
        }
        
        /// <summary>
        /// Walks the matches left to right and returns the first src that is not forbidden and
        /// resolves, relative to item's own zip path, to a content item.
        /// </summary>
        private ContentItem GetImageContentFromHtml(Regex rgx, ContentItem item, string html)
        {
            if (!rgx.IsMatch(html)) 
                return null;
            var last = 0;
            try
            {
                while (last < html.Length)
                {
                    var match = rgx.Match(html, last);
                    if (match.Length == 0)
                        break;
                    var result = match.Groups["source"].Value;
                    foreach (var s in forbidden)
                    {
                        if (result.EndsWith(s))
                        {
                            result = null;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(result))
                    {
                        var contentItem = epub.FindByRelativePath(item.ZipPath, result);
                        if (contentItem != null)
                        {
                            return contentItem;
                        }
                    }
                    // Resumes just past the current match: a match at index 10 with length 30
                    // restarts the search at 40.
                    last = match.Index + match.Length;
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
