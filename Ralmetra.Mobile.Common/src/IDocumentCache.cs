/*
 * Declares one operation on the document cache, FinishUpdater, which takes no arguments and
 * returns nothing.
 */
using Ralmetra.Mobile.Common.Download;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Common.Settings;
using System.Net.Http;
using System.Reactive.Linq;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Sync;

namespace Ralmetra.Mobile.Common
{
    public interface IDocumentCache
    {
        void FinishUpdater();
    }
}
