using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Publication;
using Optional.Unsafe;

namespace Ralmetra.Shelf.Publication
{
    /// <summary>
    /// A shelf row for an ebook and its linked audiobook shown as one title: both formats are
    /// shown, and the download state follows the part of the chosen presentation mode.
    /// </summary>
    public class SynchrobookModel : PublicationModel
    {
        public SynchrobookModel(IPublication publication, ICoverService coverService)
            : base(publication, coverService)
        {
        }

        public override bool ShowAudioFormat => true;

        public override bool ShowEbookFormat => true;

        public override bool HasAudioContentDownloaded => Audiobook.IsDownloaded;

        public override bool HasEbookContentDownloaded => Ebook.IsDownloaded;

        protected override IPublication DownloadingPublication =>
            Publication.PresentationMode == Mobile.Common.Data.PresentationMode.Audio ? Audiobook : Ebook;

        private IEbook Ebook => Publication.IsEbook
            ? (IEbook)Publication
            : ((IAudiobook)Publication).LinkedEbook.ValueOrFailure();

        private IAudiobook Audiobook => Publication.IsAudio
            ? (IAudiobook)Publication
            : ((IEbook)Publication).LinkedAudiobook.ValueOrFailure();
    }
}
