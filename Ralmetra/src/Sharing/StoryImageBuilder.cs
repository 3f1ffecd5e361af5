using System.Reactive.Linq;
using Optional;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Temp;

namespace Ralmetra.Sharing
{
    /// <summary>
    /// Makes the story picture of a shared publication once and keeps it in the temp folder: a story
    /// made before is given again; else it is drawn from the cover on the device when that is good
    /// enough, else from the server's cover downloaded to the temp folder (any quality). The
    /// platform draws the picture and decodes covers.
    /// </summary>
    public abstract class StoryImageBuilder : IStoryImageBuilder
    {
        private readonly ITempFileDownloadService _tempFileDownloadService;

        protected StoryImageBuilder(IContainer container)
        {
            FileService = container.Resolve<IPublicationFileService>();
            _tempFileDownloadService = container.Resolve<ITempFileDownloadService>();
        }

        protected IPublicationFileService FileService { get; }

        public IObservable<Option<string>> GetStoryImage(ShareRequest model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var storyPath = FileService.GetPathToTempFile($"{model.LocalId}-story.jpg");
            if (FileService.CheckFileExists(storyPath))
            {
                return Observable.Return(storyPath.Some());
            }

            return GetLocalCoverImage(model.CoverUri).Match(
                cover => Observable.Defer(() => Observable.Return(CreateStory(model, cover, storyPath))),
                () => model.CoverUrl.Match(
                    url => FromDownloadedCover(model, url, storyPath),
                    () => Observable.Return(Option.None<string>())));
        }

        /// <summary>Draws the story into the file; None when it could not be made.</summary>
        protected abstract Option<string> CreateStory(ShareRequest model, ICoverImage coverImage, string storyFilePath);

        /// <summary>The cover file decoded; None when it is missing, unreadable or (unless accepted) too small.</summary>
        protected abstract Option<ICoverImage> GetLocalCoverImage(string coverImageUri, bool acceptLowQualityCover = false);

        private IObservable<Option<string>> FromDownloadedCover(ShareRequest model, string coverUrl, string storyPath)
        {
            var coverFileName = $"{model.LocalId}-story-cover.jpg";
            var coverPath = FileService.GetPathToTempFile(coverFileName);
            Option<string> Story() => GetLocalCoverImage(coverPath, acceptLowQualityCover: true)
                .FlatMap(cover => CreateStory(model, cover, storyPath));

            if (FileService.CheckFileExists(coverPath))
            {
                return Observable.Defer(() => Observable.Return(Story()));
            }

            return Observable.Create<Option<string>>(observer =>
            {
                var subscription = _tempFileDownloadService.DownloadedStream
                    .Where(response => response.FileName == coverFileName)
                    .Take(1)
                    .Select(_ => Story())
                    .Subscribe(observer);
                _tempFileDownloadService.Enqueue(TempFileRequest.TempCoverRequest(coverUrl, coverFileName, model.RemoteId));
                return subscription;
            });
        }
    }
}
