/*
 * Checks that a downloaded audio file opens with its audiobook's key, which is looked up in Realm
 * by the item's audiobook local id. An error is reported when opening fails and no retries are
 * left.
 */
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using System;
using System.Runtime.CompilerServices;

namespace Ralmetra.Mobile.Sync.Extensions
{
    public static class AudioFileDownloadItemExtensions
    {
        public static bool CanOpenAudioFile(this AudioFileDownloadItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            var realmFactory = IoCContainer.Instance.Resolve<IRealmFactory>();
            var result =  realmFactory.WithRealm(realm =>
            {
                // If the audiobook is missing or has no key, FlatMap yields None, and TryOpenFile
                // is called on that empty option.
                var audiobookOption = realmFactory
                    .GetRealmRepository<IPublicationRepository>(realm)
                    .GetAudiobookById(item.AudiobookLocalId);
                return audiobookOption
                    .FlatMap(x => x.Key)
                    .TryOpenFile(item.DestinationFileName);
            });

            // default(int) is 0. A failure with RetryLeft 2 only returns false, while a failure
            // with 0 or less is also reported.
            if (!result && item.RetryLeft <= default(int))
            {
                LogExtensions.LogReport(nameof(AudioFileDownloadItemExtensions),
                    new Exception("Invalid audio downloaded, cant open"), "Invalid audio downloaded, cant open");
            }

            return result;
        }
    }
}
