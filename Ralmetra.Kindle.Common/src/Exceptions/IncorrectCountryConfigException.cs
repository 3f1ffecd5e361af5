using System;

namespace Ralmetra.Kindle.Common.Exceptions
{
    /// <summary>The resolver named a country the program does not serve.</summary>
    public class IncorrectCountryConfigException : Exception
    {
        public IncorrectCountryConfigException() : base("The resolver returned an unknown country")
        {
        }
    }
}
