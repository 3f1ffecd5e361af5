/*
 * Signs the user out by tearing down audio and download state in a fixed order and then calling
 * the reader's deactivate routine. Logout resolves each service from the shared IoC container at
 * call time and runs every step inside one Result.Do. LogoutAsync hands the same method to
 * ObservableFactory.CreateSingle so callers can observe it. Playback stops first, then both
 * download queues are cleared and awaited, then the player view model and both audio repositories
 * are cleared.
 */
using System.Reactive;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Download;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader.Utils;
using System;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;

namespace Ralmetra.Mobile.Shared
{
    public class AccountService : IAccountService
    {
        public Result<Unit> Logout()
        {
            return  Result.Do(() => {
                var playbackService = IoCContainer.Instance.Resolve<IRalmetraPlaybackService>();
                // A player that was never initialized has nothing to stop, so StopAndClear runs
                // only for other states.
                if (playbackService.State != PlayerState.NotInitialized)
                {
                    playbackService.StopAndClear();
                }
                var ebookPublicationDownloadManager = IoCContainer.Instance.Resolve<ICoverFilesDownloadManager>();
                ebookPublicationDownloadManager.ClearQueue();
                // Blocks until the manager reports an empty queue, so the later clears start only
                // after this wait returns.
                ebookPublicationDownloadManager.WaitForEmptyQueue();

                var audioFileDownloadManager = IoCContainer.Instance.Resolve<IAudioFilesDownloadManager>();
                audioFileDownloadManager.ClearQueue();
                audioFileDownloadManager.WaitForEmptyQueue();

                var playerViewModel = IoCContainer.Instance.Resolve<IPlayerViewModel>();
                playerViewModel.ClearState();

                var audioTocRepository = IoCContainer.Instance.Resolve<IAudioTocRepository>();
                audioTocRepository.Clear();

                var audioContentRepository = IoCContainer.Instance.Resolve<IAudioContentRepository>();
                audioContentRepository.Clear();

                Reader.Utils.Misc.deactivate();
            });
        }

        public IObservable<Result<Unit>> LogoutAsync()
        {
            return ObservableFactory.CreateSingle(Logout);
        }
    }
}
