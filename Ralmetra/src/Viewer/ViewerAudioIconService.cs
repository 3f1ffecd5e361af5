using System;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Optional;

namespace Ralmetra.Viewer
{
    /// <summary>
    /// The reader's switch-to-audio icon: headphones for an ebook linked to an audiobook, the
    /// text-to-speech icon when that audio is synthesized speech. Samples, manual and local-only
    /// books (outside the service's catalogue) have no audio to switch to.
    /// </summary>
    public class ViewerAudioIconService : IViewerAudioIconService
    {
        public const string AudiobookIcon = "ic_headphones";
        public const string TtsIcon = "ic_tts";

        private readonly IRealmFactory _realmFactory;

        public ViewerAudioIconService(IRealmFactory realmFactory)
        {
            _realmFactory = realmFactory ?? throw new ArgumentNullException(nameof(realmFactory));
        }

        public Option<string> IconForAvailableAudioFormat(Option<Guid> ebookId) =>
            ebookId.FlatMap(id => _realmFactory.UseRepository<IPublicationRepository, Option<string>>(r => r.GetEbookById(id)
                .Filter(ebook => !ebook.IsSample && !ebook.IsManual && !ebook.IsLocalOnly)
                .FlatMap(ebook => ebook.LinkedAudiobook)
                .Map(audiobook => audiobook.HasTtsContent ? TtsIcon : AudiobookIcon)));
    }
}
