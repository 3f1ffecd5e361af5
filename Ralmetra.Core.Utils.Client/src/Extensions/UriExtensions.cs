/*
 * Rebuilds an absolute URI from its path segments with the last one replaced, or joins its last
 * few segments with a separator. Only scheme, authority and segments are read, so queries are
 * dropped.
 */
using System;
using System.Linq;

namespace Ralmetra.Core.Utils.Client.Extensions
{
    public static class UriExtensions
    {
        public static Uri ReplaceLastSegment(this Uri source, string replacement)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (replacement == null)
            {
                throw new ArgumentNullException("replacement");
            }

            var uriString = string.Concat(source.Scheme, "://", source.Authority);

            for (var i = 0; i < source.Segments.Length - 1; i++)
            {
                uriString += source.Segments[i];
            }

            uriString = uriString.Trim('/');

            return new Uri(uriString + "/" + replacement);
        }

        public static string JoinLastSegments(this Uri source, int numberOfSegments, string separator)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var absolutePath = source.Segments.ToList();
            if (absolutePath.Count() < numberOfSegments)
            {
                return source.LocalPath;
            }
            // Reversing, taking and reversing again keeps the last segments in order: /a/b/c with
            // two segments and "." gives b.c.
            absolutePath.Reverse();

            absolutePath = absolutePath.Take(numberOfSegments).Select(s => s.Trim('/')).ToList();
            absolutePath.Reverse();

            return string.Join(separator, absolutePath);
        }
    }
}
