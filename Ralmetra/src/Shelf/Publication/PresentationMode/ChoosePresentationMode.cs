using Optional;

namespace Ralmetra.Shelf.Publication.PresentationMode
{
    /// <summary>
    /// What the choose-presentation-mode dialog is opened for: the ebook and audiobook remote ids,
    /// and, for a publication not stored on the device, its title, author and cover address.
    /// </summary>
    public class ChoosePresentationMode
    {
        private ChoosePresentationMode(Option<long> ebookId, Option<long> audioId, Option<string> title, Option<string> author, Option<string> coverUrl)
        {
            EbookId = ebookId;
            AudioId = audioId;
            Title = title;
            Author = author;
            CoverUrl = coverUrl;
        }

        public Option<long> EbookId { get; }

        public Option<long> AudioId { get; }

        public Option<string> Title { get; }

        public Option<string> Author { get; }

        public Option<string> CoverUrl { get; }

        public static ChoosePresentationMode FromLocalSynchrobook(long ebookId, long audioId) =>
            new(ebookId.Some(), audioId.Some(), Option.None<string>(), Option.None<string>(), Option.None<string>());

        public static ChoosePresentationMode FromLocalAudiobook(long audioId) =>
            new(Option.None<long>(), audioId.Some(), Option.None<string>(), Option.None<string>(), Option.None<string>());

        public static ChoosePresentationMode FromRemote(long ebookId, long audioId, Option<string> title, Option<string> author, Option<string> coverUrl) =>
            new(ebookId.Some(), audioId.Some(), title, author, coverUrl);
    }
}
