/*
 * Signals that no key could be read for an existing database after the retries.
 */
using System;

namespace Ralmetra.Mobile.Platform.Exceptions;

public class DbKeyInitReadException : Exception
{
    public DbKeyInitReadException() : base("Can't read database key for existing database.")
    {
    }
}
