/*
 * Rounds long counts to whole-number percentages and opens embedded images from this assembly's
 * Content resources.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ralmetra.Kindle.Common
{
    internal static class Utils
    {
        private static readonly Assembly ThisExe = typeof(Utils).Assembly;

        /// <summary>
        /// Halves round away from zero: 1 of 8 is 12.5, which gives 13.
        /// </summary>
        internal static int AsPercentOf(this long fpr, long totalLength)
        {
            return (int)Math.Round(100.0 * fpr / totalLength, MidpointRounding.AwayFromZero);
        }

        internal static Stream GetEmbeddedImage(string name)
        {
            return ThisExe.GetManifestResourceStream($"Ralmetra.Kindle.Common.Content.{name}");
        }
    }
}
