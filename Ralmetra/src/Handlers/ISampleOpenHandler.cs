/*
 * Downloads a sample and opens it in a single call that returns nothing.
 */
using Ralmetra.Mobile.Db.Samples.Models;

namespace Ralmetra.Handlers
{
    public interface ISampleOpenHandler
    {
        void DownloadAndOpen(ISample sample);
    }
}
