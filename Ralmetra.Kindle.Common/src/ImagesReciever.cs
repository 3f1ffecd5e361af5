using System.IO;
using System.Reflection;

namespace Ralmetra.Kindle.Common
{
    /// <summary>
    /// Resource names are built as "Ralmetra.Kindle.Common.Content." plus the file name, so images
    /// must be embedded under that folder.
    /// </summary>
    public static class ImagesReciever
    {
        private static readonly Assembly CurrentAssembly = typeof(ImagesReciever).Assembly;

        public static Stream GetEmbeddedImage(string name)
        {
            // Returns null when no resource has that name; Image.FromStream callers do not check
            // for it.
            return CurrentAssembly.GetManifestResourceStream($"Ralmetra.Kindle.Common.Content.{name}");
        }

    }
}
