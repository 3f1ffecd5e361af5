/*
 * Callback signature that receives the plugin whose update has started.
 */
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Sync.Events
{
    public delegate void UpdatingPluginStarted(PluginInfo plugin);
}
