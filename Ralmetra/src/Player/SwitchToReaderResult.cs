using Optional;

namespace Ralmetra.Player
{
    /// <summary>
    /// What switching from the player to the reader has to do for a publication: open the reader
    /// (for the ebook to open), download or buy the ebook in the reader, restore it from the trash
    /// (perhaps after the user confirms), or close the player.
    /// </summary>
    public sealed class SwitchToReaderResult
    {
        public enum Action
        {
            Open,
            Download,
            BuyEbook,
            RestoreFromTrash,
            Close
        }

        private SwitchToReaderResult(Action requestedAction, Guid publicationId, Option<Guid> ebookId, bool requireConfirmation)
        {
            RequestedAction = requestedAction;
            PublicationId = publicationId;
            EbookId = ebookId;
            RequireConfirmation = requireConfirmation;
        }

        public Action RequestedAction { get; }

        public Guid PublicationId { get; }

        public Option<Guid> EbookId { get; }

        public bool RequireConfirmation { get; }

        public static SwitchToReaderResult OpenReader(Guid publicationId) =>
            new SwitchToReaderResult(Action.Open, publicationId, Option.None<Guid>(), false);

        public static SwitchToReaderResult DownloadInReader(Guid publicationId) =>
            new SwitchToReaderResult(Action.Download, publicationId, Option.None<Guid>(), false);

        public static SwitchToReaderResult BuyEbook(Guid publicationId) =>
            new SwitchToReaderResult(Action.BuyEbook, publicationId, Option.None<Guid>(), false);

        public static SwitchToReaderResult RestoreFromTrash(Guid publicationId, Guid ebookId, bool requireConfirmation) =>
            new SwitchToReaderResult(Action.RestoreFromTrash, publicationId, ebookId.Some(), requireConfirmation);

        public static SwitchToReaderResult Close(Guid publicationId) =>
            new SwitchToReaderResult(Action.Close, publicationId, Option.None<Guid>(), false);
    }
}
