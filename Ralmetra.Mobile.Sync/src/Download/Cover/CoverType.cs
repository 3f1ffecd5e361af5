/*
 * Two kinds of cover image; the enum is internal to the assembly because it has no access
 * modifier.
 */
namespace Ralmetra.Mobile.Sync.Download.Cover;

enum CoverType
{
    Miniature,
    PlaybackCover
}
