/*
 * Refreshes the actual-download state of every chapter of an audiobook and then of the audiobook
 * itself; a null audiobook throws ArgumentNullException before any chapter is touched.
 */
using System;
using Ralmetra.Mobile.Db.Audio.Models;


namespace Ralmetra.Mobile.Db.Publications.Models
{
    public static class AudiobookExtensions
    {
        public static void UpdateActualDownloadOfAllChapters(this IAudiobook audiobook)
        {
            if (audiobook == null)
            {
                throw new ArgumentNullException(nameof(audiobook));
            }

            foreach (var chapter in audiobook.Chapters)
            {
                chapter.TryUpdateActualDownload();
            }

            audiobook.UpdateActualDownload();
        }
    }
}
