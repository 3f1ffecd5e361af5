using System;
using JetBrains.Annotations;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

public static class KindleRealmObjectExtensions
{
    /// <summary>
    /// Runs the action in a write transaction on the realm that owns the object, so it must be
    /// managed and not detached.
    /// </summary>
    public static void Write([NotNull] this RealmObject realmObject, [NotNull] Action action)
    {
        if (realmObject == null)
        {
            throw new ArgumentNullException(nameof(realmObject));
        }

        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        realmObject.Realm.RunInTransaction(action);
    }

    /// <summary>
    /// A stored object is changed in a write transaction; one not yet added is changed in place.
    /// </summary>
    public static void WriteIfManaged([NotNull] this RealmObject realmObject, [NotNull] Action action)
    {
        if (realmObject.IsManaged)
        {
            realmObject.Write(action);
        }
        else
        {
            action();
        }
    }
}
