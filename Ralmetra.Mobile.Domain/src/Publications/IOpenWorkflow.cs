/*
 * Tries to open a publication, with its unlimited info and a flag allowing content that is not yet
 * downloaded, or a sample. Each call returns a bool.
 */
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Samples.Models;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface IOpenWorkflow
    {
        bool TryOpen(IPublication publication, Db.Unlimited.Models.IUnlimitedInfo unlimitedInfo, bool openNotDownloadedContent);
        bool TryOpen(ISample sample);
    }
}
