namespace Ralmetra.Events.Player;

using System;
using Core.Utils.Client;
using Mobile.Common;

/// <summary>
/// Taps on a chapter row of the player's table of contents; the chapter list reacts to them.
/// </summary>
public static class AudioChaptersViewEvents
{
    public class ChapterSelected
    {
        private ChapterSelected(Guid localId)
        {
            LocalId = localId;
        }

        public Guid LocalId { get; }

        public static void Publish(Guid localId) => EventsHub.Publish(new ChapterSelected(localId));
    }

    public class ChapterStateActionRequested
    {
        private ChapterStateActionRequested(Guid localId, DownloadableModelState state)
        {
            LocalId = localId;
            State = state;
        }

        public Guid LocalId { get; }

        /// <summary>The row's download state when it was tapped.</summary>
        public DownloadableModelState State { get; }

        public static void Publish(Guid localId, DownloadableModelState state) =>
            EventsHub.Publish(new ChapterStateActionRequested(localId, state));
    }
}
