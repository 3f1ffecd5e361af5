using System;
using System.IO;

namespace Ralmetra.Core.Utils.Encryption
{
    public interface IReadingAlgorithm : IDisposable
    {
        long DecryptedLength { get; }
        long DecryptedPosition { get; }

        int Read(Stream encrypted, byte[] buffer, int offset, int count);

        // returns new position
        long SetPosition(long offset, SeekOrigin origin);
    }
}
