using System;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.UsbCommon;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>Sign-in, plan data and sessions with the sync service.</summary>
    public interface ISyncManager
    {
        event Action<AbstractUnlimitedResponse> OnUnlimitedStateUpdate;

        /// <summary>Signs in a new user (resolving the user's country first) and stores the user.</summary>
        Task<Unlimited> SignInAsync(string login, string password);

        Task<Unlimited> LoginAsync(string login, string password);

        /// <summary>Refreshes the stored user's plan; null when that fails.</summary>
        Task<Unlimited> TryUpdateUnlimitedInfo();

        /// <summary>Opens a session for the attached Kindle (registering it when new) and sends the reading stats.</summary>
        Task<ISyncSession> LoginAsync(LoginData login, IMountedDevice connectedDevice, ReadBookData[] readBooks = null);

        /// <summary>Frees a place for a new Kindle by recycling the given one.</summary>
        Task<RecycleRequestOutcome> RecycleDeviceAsync(KindleDevice device);
    }
}
