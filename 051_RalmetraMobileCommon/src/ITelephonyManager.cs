using Optional;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// The device's SIM, as the platform reads it.
    /// </summary>
    public interface ITelephonyManager
    {
        /// <summary>
        /// The SIM's operator code (MCC+MNC) while a SIM is ready; a shared code is given as its
        /// operator's own where the platform can tell.
        /// </summary>
        Option<string> GetNormalizedSimOperator();
    }
}
