/*
 * Removes an audiobook by first stopping playback that refers to it and deleting its audio
 * content, then handing record removal to the base workflow's RemoveVersionInfo. A null argument
 * throws, and a non-audio document returns false with nothing changed.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Workflow;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.AudioPlayer.Workflow
{
    public class PublicationRemoveContentWorkflow : RemoveContentWorkflow
    {
        public PublicationRemoveContentWorkflow(IVersionInfoRepository versionInfoRepository,
            IDocsWrapper docs,
            ISampleInfoRepository sampleInfoRepository,
            IIssueWrapper issueWrapper,
            ILogService logService)
            : base(versionInfoRepository, docs, sampleInfoRepository, issueWrapper, logService)
        {
        }

        public override async Task<bool> RemoveAudiobook(IVersionInfo documentVersionInfo, bool moveToTrash, bool removeFromShelves = true)
        {
            if (documentVersionInfo == null)
            {
                throw new ArgumentNullException("documentVersionInfo");
            }

            if (!documentVersionInfo.IsAudio)
            {
                return false;
            }

            // Audio teardown and deletion are awaited before the version record is removed, and
            // RemoveVersionInfo's result becomes this method's result.
            await RemoveAudioData(documentVersionInfo);
            return RemoveVersionInfo(documentVersionInfo, moveToTrash, removeFromShelves);
        }

        private static async Task RemoveAudioData(IVersionInfo audioVersionInfo)
        {
            // Services are resolved from the global container at call time rather than injected
            // through the constructor.
            var playbackService = IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
            var playerViewModel = IoCContainer.Instance.Resolve<IPlayerViewModel>();

            // Playback is stopped only when the playback service holds this book and is ready. The
            // view model is cleared whenever either the playback service or the view model itself
            // refers to this book, so it can be cleared twice.
            if (playbackService.IsInitializedWithAudio(audioVersionInfo))
            {
                if (playbackService.IsPlaybackReady())
                {
                    playbackService.StopAndClear();
                }
                playerViewModel.ClearState();
            }

            if (playerViewModel.IsInitializedWithAudio(audioVersionInfo))
            {
                playerViewModel.ClearState();
            }

            var audioContentService = IoCContainer.Instance.Resolve<IAudioContentService>();
            await audioContentService.DeleteAudioContent(audioVersionInfo);
        }
    }
}
