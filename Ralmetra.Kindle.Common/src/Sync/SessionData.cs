using System;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Kindle.Common.Db;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>A session opened for a Kindle: the server's login answer and the device it was opened for.</summary>
    public sealed class SessionData
    {
        public SessionData(LoginUnlimitedResponse rawData, KindleDevice device)
        {
            RawData = rawData ?? throw new ArgumentNullException(nameof(rawData));
            Device = device;
        }

        public LoginUnlimitedResponse RawData { get; }
        public KindleDevice Device { get; }
        public string SessionId => RawData.SessionId;
    }
}
