/*
 * Declares native navigation to viewer and player screens, each reachable by a local Guid id or by
 * a standalone epub path or sample URL.
 */
using System;

namespace Ralmetra.Mobile.UI;

public interface INativeNavigationService
{
    void GoBack(bool withExitToBottomAnimation = true);
    bool IsPlayerVisible();

    /// <summary>
    /// Only the enter animation flag defaults to true; every other optional flag here defaults to
    /// false.
    /// </summary>
    void NavigateToViewer(Guid localId, bool isSample = false, bool doNotSyncOnOpen = false,
        bool withEnterFromBottomAnimation = true, bool openEbookFromAudio = false, bool openPlayerOnFailure = false);
    void NavigateToViewer(string pathToEpub);

    /// <summary>
    /// Unlike the viewer overload, openReaderOnFailure defaults to true.
    /// </summary>
    void NavigateToPlayer(Guid localId, bool doNotSyncOnOpen = false,
        bool withEnterFromBottomAnimation = true, bool openEbookFailed = false, bool openReaderOnFailure = true);
    void NavigateToPlayer(string sampleUrl, string coverUrl, string title);
}
