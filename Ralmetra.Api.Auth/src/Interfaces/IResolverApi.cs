/*
 * Declares lookups that return a ResolverResponse for a user's credentials, a country code or a
 * server URL. Omitting deviceOs passes Android, and C# compiles that default into each calling
 * site.
 */
using Ralmetra.Api.Auth.Model.Enums;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Model.Models;

namespace Ralmetra.Api.Auth.Interfaces
{
    public interface IResolverApi
    {
        Task<ResolverResponse> ResolveUser(string loginOrEmail, string password, MobileOperatingSystem deviceOs = MobileOperatingSystem.Android);
        Task<ResolverResponse> ResolveCountry(string countryCode, MobileOperatingSystem deviceOs = MobileOperatingSystem.Android);
        Task<ResolverResponse> ResolveServer(string serverUrl, MobileOperatingSystem deviceOs = MobileOperatingSystem.Android);
    }
}
