/*
 * Holds a data stream's compression mode, input and length, adding a read-only version number set
 * once at construction.
 */
using System.IO;

namespace Ralmetra.Core.Comm.Client
{
    public class AppDataStreamInfo : DataStreamInfo
    {
        private long version;

        public long Version
        {
            get { return version; }
        }

        public AppDataStreamInfo(byte compressionMode, Stream input, uint len, long ver) : base(compressionMode, input, len)
        {
            this.version = ver;
        }
    }
}
