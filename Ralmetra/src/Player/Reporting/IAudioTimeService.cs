/*
 * Starts word counting for a document and audio pair and stops it while saving stats. Both stop
 * flags default to false.
 */
namespace Ralmetra.Player.Reporting
{
    public interface IAudioTimeService
    {
        void StopAndSaveStats(bool clearLastSaveTime = false, bool clearPublicationData = false);
        void StartWordCounting(Guid documentId, Guid audioId);
        bool IsCountingWords { get; }
    }
}
