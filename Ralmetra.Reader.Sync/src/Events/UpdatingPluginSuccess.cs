/*
 * Callback signature that receives the plugin whose update succeeded.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    public delegate void UpdatingPluginSuccess(PluginInfo plugin);
}
