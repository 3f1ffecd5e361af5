/*
 * Kinds of temporary file request: audio sample cover, general, or temporary cover.
 */
namespace Ralmetra.Mobile.Sync.Download.Temp;

public enum TempRequestKind
{
    AudioSampleCover,
    General,
    TempCover
}
