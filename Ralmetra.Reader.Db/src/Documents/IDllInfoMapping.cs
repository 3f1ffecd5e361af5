using System.Collections.Generic;

namespace Ralmetra.Reader.Db.Documents
{
    /// <summary>
    /// Storage access for plugin DLL records: lookup by plugin id and file, a registration check,
    /// deletion, and lists of updated DLLs and those queued for deletion.
    /// </summary>
    internal interface IDllInfoMapping
    {
        void delete(DllInfo info);
        bool isRegisteredDll(string dllFile);
        DllInfo getPluginDll(long pluginId, string file);

        List<DllInfo> UpdatedDlls { get; }
        List<DllInfo> ToDelete { get; }
    }
}
