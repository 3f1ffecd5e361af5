/*
 * Resolves the absolute path of an audio chapter's file by handing the chapter to the publication
 * file service from the global container. A null chapter throws ArgumentNullException.
 */
using System;
using System.Runtime.CompilerServices;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Sync.Extensions
{
    public static class AudioChapterExtensions
    {
        public static string GetAbsoluteFilePath(this IAudioChapter audioChapter)
        {
            if (audioChapter is null)
            {
                throw new ArgumentNullException(nameof(audioChapter));
            }

            // The service is resolved anew on every call rather than cached.
            var publicationFileService = IoCContainer.Instance.Resolve<IPublicationFileService>();
            return publicationFileService.GetAbsolutePathForAudioFile(audioChapter);
        }
    }
}
