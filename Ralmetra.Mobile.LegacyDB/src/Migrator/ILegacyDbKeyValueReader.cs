/*
 * Contract for producing a T from an open connection, with TableName so callers can check that the
 * table exists first.
 */
using System;

namespace Ralmetra.Mobile.LegacyDB.Migrator
{
    public interface ILegacyDbKeyValueReader<out T>
    {
        string TableName { get; }
        T Read(IDisposable connection);
    }
}
