/*
 * Callback signature that receives the plugin whose update failed.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    public delegate void UpdatingPluginFailure(PluginInfo plugin);
}
