using System;

namespace Ralmetra.Kindle.Common.Exceptions
{
    /// <summary>The resolver knew no country for the login: the sign-in counts as wrong credentials.</summary>
    public class EmptyResolverResponseException : Exception
    {
        public EmptyResolverResponseException() : base("Resolver returned no data for the user")
        {
        }
    }
}
