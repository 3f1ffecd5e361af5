using Optional;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Sync.Errors;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>The country the program serves: chosen by the user or taken from the system language.</summary>
    public interface ICountryService
    {
        /// <summary>True when no country is known yet and the user has to pick one.</summary>
        bool ShouldChooseCountry();

        void ChangeUiToCountry(Country country);

        Option<ServerConfig, ResolveServerAddressError> ResolveServerAddress(Country country);

        bool IsCountryChosen();
    }
}
