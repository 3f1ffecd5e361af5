using System;

namespace Ralmetra.Kindle.Common.Exceptions
{
    /// <summary>The Kindle was disconnected while books were transferred to it.</summary>
    public class KindleDisconnectedException : Exception
    {
        public KindleDisconnectedException() : base("Kindle was disconnected")
        {
        }
    }
}
