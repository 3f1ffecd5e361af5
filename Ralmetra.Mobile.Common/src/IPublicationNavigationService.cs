/*
 * Declares navigation to the player, reader, audio table of contents and audio settings for a
 * publication version, optionally at a spine index and chapter position. It also offers id-based
 * navigation and a CanOpen check.
 */
using Ralmetra.Mobile.Common.Publication;

namespace Ralmetra.Mobile.Common
{
    public interface IPublicationNavigationService
    {
        void NavigateToPlayerView(IVersionInfo version);

        void NavigateToPlayerView(IVersionInfo version, short spineIndex, int currPositionInChapter);

        void NavigateToReaderView(IVersionInfo version, short spineIndex, int currPositionInChapter);
        
        void NavigateToAudioTocView(IVersionInfo doc, IVersionInfo audio, bool isUpdateAvailable);

        void NavigateToAudioSettings();

        bool NavigateToView(long versionId);

        bool CanOpen(long versionId);
    }
}
