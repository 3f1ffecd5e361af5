/*
 * Manages where font preview images are stored on disk: a Fonts/Previews folder under the
 * platform's files directory. When that directory setting is relative, it is resolved against the
 * current working directory. CreateImagePreviewFileName makes sure the folder exists and picks an
 * unused file name. Callers turn that name into a full path with GetAbsolutePathForImagePreview or
 * GetPathForImagePreview. The IFontItem overloads work only from the preview path already stored
 * on the item.
 */
using System;
using System.IO;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Font.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Db.Font
{
    public class FontFileService : IFontFileService
    {
        /// <summary>
        /// IPlatformInfo is resolved once here, but FilesDir is read again on every path
        /// computation, so a change to it affects later paths.
        /// </summary>
        public FontFileService(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _platformInfo = container.Resolve<IPlatformInfo>();
        }

        /// <summary>
        /// Example: a FilesDir of "data" with a working directory of "/app" gives "/app/data". A
        /// rooted FilesDir is used unchanged.
        /// </summary>
        protected string FilesDirectoryFullPath =>
            Path.IsPathRooted(_platformInfo.FilesDir)
                ? _platformInfo.FilesDir
                : Path.Combine(global::System.IO.Directory.GetCurrentDirectory(), _platformInfo.FilesDir);

        private string FontPreviewsDirectoryFullPath
            => Path.Combine(FilesDirectoryFullPath, FontPreviewsRelativePath);

        /// <summary>
        /// Returns only a bare file name, not a path. The result is None if the previews folder is
        /// missing and cannot be created, because the catch swallows every exception and returns
        /// the default Option.
        /// </summary>
        public Option<string> CreateImagePreviewFileName()
        {
            if (!Directory.Exists(this.FontPreviewsDirectoryFullPath))
            {
                try
                {
                    Directory.CreateDirectory(this.FontPreviewsDirectoryFullPath);
                }
                catch
                {
                    return default;
                }
            }

            // Each candidate is a Guid in "N" format (32 hex digits, no hyphens). The loop draws
            // again only while a file with that name already exists in the previews folder.
            string newFileName;
            do
            {
                newFileName = global::System.Guid.NewGuid().ToString("N");
            } while (File.Exists(Path.Combine(this.FontPreviewsDirectoryFullPath, newFileName)));

            return Option.Some(newFileName);
        }

        public virtual bool ImagePreviewFileExists(IFontItem fontItem)
        {
            if (fontItem == null)
            {
                throw new ArgumentNullException(nameof(fontItem));
            }

            // A None path maps to None, and ValueOrDefault turns that into false.
            return fontItem.ImagePreviewFilePath.Map(global::System.IO.File.Exists).ValueOrDefault();
        }

        public virtual Option<string> GetAbsolutePathForImagePreview(IFontItem fontItem)
        {
            if (fontItem == null)
            {
                throw new ArgumentNullException(nameof(fontItem));
            }

            // Returns the stored path unchanged, without joining it to the previews folder. The
            // result is None when the item has no preview path.
            return fontItem.ImagePreviewFilePath;
        }

        /// <summary>
        /// Joins the given name to the previews folder; a null name throws.
        /// </summary>
        public string GetAbsolutePathForImagePreview(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            return Path.Combine(this.FontPreviewsDirectoryFullPath, fileName);
        }

        /// <summary>
        /// Overridable entry point that, by default, gives the same absolute path as the string
        /// overload above.
        /// </summary>
        public virtual string GetPathForImagePreview(string fileName)
            => GetAbsolutePathForImagePreview(fileName);

        private const string FontsDirectoryName = "Fonts";

        private const string PreviewsDirectoryName = "Previews";

        /// <summary>
        /// Static, so the relative part is built once and shared by every instance.
        /// </summary>
        protected static readonly string FontPreviewsRelativePath
            = Path.Combine(FontsDirectoryName, PreviewsDirectoryName);

        private readonly IPlatformInfo _platformInfo;
    }
}
