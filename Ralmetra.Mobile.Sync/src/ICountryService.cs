using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Sync.Errors;
using Optional;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Interface of service allowing to change current country
/// </summary>
public interface ICountryService
{
    /// <summary>
    /// Indicates whether country should be changed
    /// </summary>
    /// <param name="pathProvider">Provider of physical storage access</param>
    /// <returns>True if any edition is present on device, false otherwise</returns>
    bool ShouldChooseCountry(IDatabasePathProvider pathProvider);

    /// <summary> 
    /// Changes UI accordingly to country chosen by user
    /// </summary>
    /// <param name="country">Selected country</param>
    void ChangeUiToCountry(Country country);

    /// <summary>
    /// Resolves server address accordingly to country chosen by user
    /// </summary>
    /// <param name="country">Selected country</param>
    /// <returns>Selected country config from resolver</returns>
    Option<ServerConfig, ResolveServerAddressError> ResolveServerAddress(Country country);
}
