using System.Collections.Generic;
using System.Threading.Tasks;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.UsbCommon;

namespace Ralmetra.Kindle.Common.Db
{
    /// <summary>The desktop program's database (one file, see JsonDb).</summary>
    public interface IKindleDatabase
    {
        Application App { get; }
        User User { get; }
        UpdateState Update { get; }
        Resolver Resolver { get; }

        Task SaveAsync();
        Task LogoutAsync();
        void SetUser(string login, string password);
        void SaveServerConfig(ServerConfig serverConfig);
        void ChangeCountry(Country country);

        /// <summary>Marks the books found on the Kindle as loaded and the downloaded ones missing there as removed.</summary>
        Task UpdateBookDeviceStatus(IList<DeviceBookMeta> booksLoadedOnDevice);
    }
}
