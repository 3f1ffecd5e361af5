/*
 * Storage access for plugin records: default and custom lists, lookups by id, name, class name or
 * type, and deletion of one plugin or all custom ones; name and type lookups return lists, while
 * id and class name return a single plugin.
 */
using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Documents
{
    internal interface IPluginMapping
    {
        List<PluginInfo> DefaultPlugins { get; }
        List<PluginInfo> CustomPlugins { get; }
        PluginInfo getById(long id);
        List<PluginInfo> getByName(string name);
        PluginInfo getByClassName(string cName);
        List<PluginInfo> getByType(int type);
        List<PluginInfo> getPluginsInfo();
        void delPluginInfo(long id);
        void deleteAllCustom();
    }
}
