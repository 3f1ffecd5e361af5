namespace Ralmetra.Player.Toc
{
    /// <summary>
    /// One audio bookmark as the table of contents lists it: its title, where in the audiobook it
    /// points (" - hh:mm:ss") and when it was made.
    /// </summary>
    public interface IAudioBookmarkModel
    {
        Guid LocalId { get; }

        Guid PublicationLocalId { get; }

        long Position { get; }

        string Title { get; }

        string LocationInPublication { get; }

        string FormattedTime { get; }
    }
}
