/*
 * Returns the permission records stored for one plugin id.
 */
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Documents
{
    internal interface IPermissionMapping
    {
        List<PluginPermissionInfo> getPluginPermissions(long pluginId);
    }
}
