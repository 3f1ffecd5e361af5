/*
 * Finds the id of a ready-to-play publication from an optional query, focus, title and author,
 * returning an Option.
 */
using Optional;

namespace Ralmetra.Player
{
    public interface IPlaybackSearchService
    {
        public Option<Guid> SearchForReadyToPlayPublication(Option<string> query, Option<string> focused, Option<string> title, Option<string> author);
    }
}
