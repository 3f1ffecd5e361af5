/*
 * Declares screen control through a write-only keep-on flag and a turn-off timeout that can be set
 * or cleared.
 */
using System;

namespace Ralmetra.Viewer
{
    public interface IViewerScreenManager
    {
        bool KeepOn { set; }
        void ClearTurnOffAfterTimeout();
        void SetTurnOffAfterTimeout(TimeSpan timeout);
    }
}
