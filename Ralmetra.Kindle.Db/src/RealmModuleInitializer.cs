/*
 * Registers this library's six Realm model classes as the default schema types through
 * RealmSchema.AddDefaultTypes. A model class left out of this list is not part of the default
 * schema.
 */
using System.Runtime.CompilerServices;
using Ralmetra.Kindle.Db.Settings.Models;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Kindle.Db.Unlimited.Models;
using Realms;
using Realms.Schema;

internal class RealmModuleInitializer
{
    /// <summary>
    /// Preserve keeps the linker from removing this method.
    /// </summary>
    [Preserve]
    public static void Initialize()
    {
        RealmSchema.AddDefaultTypes(new[]
        {
            typeof(KindleConfig), 
            typeof(KindleSyncDates), 
            typeof(KindleUnlimitedInfo),
            typeof(KindlePublication), 
            typeof(KindlePublicationContent),
            typeof(KindlePublicationTransfer)
        });
	}
}
