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

namespace Ralmetra.Viewer.Font
{
    /// <summary>
    /// Keeps the font table in step with the font files in the device's user font folders (rows of
    /// removed files go, new files get a row with their size), then lets the viewer's font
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
                        files.Where(path => !fonts.GetFontFileByPath(path).HasValue).ToList()
                            .ForEach(path => fonts.CreateFontFile(path, new FileInfo(path).Length));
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
