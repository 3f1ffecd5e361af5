using System;

namespace Ralmetra.Kindle.Common.Exceptions
{
    /// <summary>Reported when the database holds books whose status on the Kindle is unknown.</summary>
    public class UnknownBooksException : Exception
    {
        public UnknownBooksException() : base("Database contains books with unknown status")
        {
        }
    }
}
