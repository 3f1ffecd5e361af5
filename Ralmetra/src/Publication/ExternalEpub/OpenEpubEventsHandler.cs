using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Publication.ExternalEpub
{
    /// <summary>
    /// Opens the EPUB files of OpenEpubEventsHub (a file another app asked this one to view) in the
    /// reader, which imports them: a missing file or one that is no EPUB is refused with a message;
    /// without the storage permission the app's settings are opened. Listens from Init until Reset.
    /// </summary>
    public class OpenEpubEventsHandler : IOpenEpubEventsHandler, IHandleEvent<string>
    {
        private const string EpubExtension = ".epub";

        public static OpenEpubEventsHandler Instance { get; } = new OpenEpubEventsHandler();

        private readonly SerialDisposable _subscription = new SerialDisposable();

        private OpenEpubEventsHandler()
        {
        }

        public void Init()
        {
            var container = IoCContainer.Instance;
            _subscription.Disposable = OpenEpubEventsHub.EventsStream()
                .ObserveOnUI()
                .SelectMany(path => CheckOpenFile(container, path).ToObservable().Select(result => (path, result)))
                .ObserveOnUI()
                .Subscribe(opened => Open(container, opened.path, opened.result),
                    e => this.LogWarning(nameof(Init), e));
        }

        public void Reset()
        {
            _subscription.Disposable = Disposable.Empty;
        }

        public void Dispose() => Reset();

        private static async System.Threading.Tasks.Task<OpenFileResult> CheckOpenFile(IContainer container, string path)
        {
            if (!string.Equals(Path.GetExtension(path), EpubExtension, StringComparison.OrdinalIgnoreCase)
                || !container.Resolve<IExtendedStorageManager>().FileExists(path))
            {
                return OpenFileResult.GeneralError;
            }

            return await container.Resolve<IPermissionHandler>().CheckStoragePermission()
                ? OpenFileResult.CanBeOpen
                : OpenFileResult.NeedsPermission;
        }

        private void Open(IContainer container, string path, OpenFileResult result)
        {
            this.LogDebug($"{nameof(Open)} {path}: {result}");
            switch (result)
            {
                case OpenFileResult.CanBeOpen:
                    container.Resolve<INativeNavigationService>().NavigateToViewer(path);
                    break;
                case OpenFileResult.NeedsPermission:
                    container.Resolve<IPermissionHandler>().OpenAppSettings();
                    break;
                default:
                    container.Resolve<IDialogService>().ShowToast(StringResources.err_invalid_epub);
                    break;
            }
        }
    }
}
