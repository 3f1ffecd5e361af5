/*
 * Declares choosing an icon string for an ebook's available audio format, given an optional ebook
 * id.
 */
using System;
using Optional;

namespace Ralmetra.Viewer
{
    public interface IViewerAudioIconService
    {
        Option<string> IconForAvailableAudioFormat(Option<Guid> ebookId);
    }
}
