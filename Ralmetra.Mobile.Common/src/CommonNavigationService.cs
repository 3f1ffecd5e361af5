/*
 * Base for platform navigation, where subclasses supply the view-specific navigation and this
 * class turns a numeric version id into a version record looked up through the global container's
 * repository. Both id-based helpers return false when the repository has no record for the id, so
 * an unknown id and a refusal look the same to callers.
 */
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common
{
    public abstract class CommonNavigationService : IPublicationNavigationService
    {
        public abstract void NavigateToPlayerView(IVersionInfo version);
        public abstract void NavigateToPlayerView(IVersionInfo version, short spineIndex, int currPositionInChapter);
        public abstract void NavigateToReaderView(IVersionInfo version, short spineIndex, int currPositionInChapter);
        public abstract void NavigateToAudioTocView(IVersionInfo doc, IVersionInfo audio, bool isUpdateAvailable);
        public abstract void NavigateToAudioSettings();
        protected abstract bool NavigateToView(IVersionInfo versionInfo);

        public bool NavigateToView(long versionId)
        {
            var repository = IoCContainer.Instance.Resolve<IVersionInfoRepository>();
            var versionInfo = repository.GetById(versionId);

            // The short-circuit keeps the abstract overload from ever being called with null.
            return versionInfo != null && NavigateToView(versionInfo);
        }

        public bool CanOpen(long versionId)
        {
            var repository = IoCContainer.Instance.Resolve<IVersionInfoRepository>();
            var versionInfo = repository.GetById(versionId);

            // Whether it can be opened comes only from the record's own CanBeOpened flag; no
            // navigation happens here.
            return versionInfo != null && versionInfo.CanBeOpened;
        }
    }
}
