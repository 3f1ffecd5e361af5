using System.Threading.Tasks;
using Optional;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// Facts about the device itself: maker, model, platform, whether it is an emulator and whether
    /// it has only the maker's mobile services (no Google Play services).
    /// </summary>
    public interface IDeviceInfo
    {
        string RuntimePlatform { get; }
        string Manufacturer { get; }
        string Model { get; }
        Task<Option<bool>> IsEmulator();
        bool IsGalvorioMsOnly();
    }
}
