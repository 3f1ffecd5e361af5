using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Font;
using Ralmetra.Mobile.IoC;
using Ralmetra.Viewer.Font.TTF;
using Optional;

namespace Ralmetra.Viewer.Font
{
    /// <summary>
    /// Keeps the font table in step with the font files in the device's user font folders (rows of
    /// removed files go, new files that can be read get a row with their size and the names and
    /// style read from the file), then lets the viewer's font
    /// repository read the table again. Done once; a forced refresh does it again.
    /// </summary>
    public class ViewerFontCache : IViewerFontCache
    {
        private static readonly string[] FontExtensions = { ".ttf", ".otf" };

        private readonly IContainer _container;
        private readonly SemaphoreSlim _refreshing = new SemaphoreSlim(1, 1);
        private bool _refreshed;

        public ViewerFontCache(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public async Task Refresh(bool force = false)
        {
            await _refreshing.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_refreshed && !force)
                {
                    return;
                }

                await Task.Run(() =>
                {
                    var files = FindFontFiles();
                    _container.Resolve<IRealmFactory>().UseRepository<IFontRepository>(fonts =>
                    {
                        fonts.RemoveAllWithoutPaths(files);
                        var newFiles = files.Where(path => !fonts.GetFontFileByPath(path).HasValue).ToList();
                        foreach (var meta in _container.Resolve<ITtfMetaReader>().ReadFiles(newFiles))
                        {
                            var file = fonts.CreateFontFile(meta.FullPath, new FileInfo(meta.FullPath).Length);
                            file.UpdateHasValidHeader(meta.HasValidHeader);
                            file.UpdateHasHeadTable(meta.HasHeadTable);
                            file.UpdateHasNameTable(meta.HasNameTable);
                            file.UpdateFontFamily(meta.FontFamily);
                            file.UpdateFontSubfamily(meta.FontSubfamily);
                            file.UpdateFontName(meta.FontName);
                            file.UpdateIsBold(meta.IsBold.ToOption());
                            file.UpdateIsItalic(meta.IsItalic.ToOption());
                        }
                    });
                    _container.Resolve<IViewerFontRepository>().Init();
                }).ConfigureAwait(false);
                _refreshed = true;
            }
            finally
            {
                _refreshing.Release();
            }
        }

        private List<string> FindFontFiles() =>
            (_container.Resolve<IPlatformInfo>().UserFontDirs ?? Enumerable.Empty<string>())
                .Where(Directory.Exists)
                .SelectMany(Directory.EnumerateFiles)
                .Where(path => FontExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
                .ToList();
    }
}
