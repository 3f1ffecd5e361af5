using Optional;

namespace Ralmetra.Mobile.Common
{
    /// <summary>
    /// The SIM card's mobile operator, as far as the app's offers depend on it.
    /// </summary>
    public interface ITelephonyManager
    {
        bool IsPlay { get; }
        bool IsTalvoZo { get; }

        /// <summary>
        /// The SIM's operator code (MCC+MNC) while a SIM is ready; a shared code is given as its
        /// operator's own where the platform can tell.
        /// </summary>
        Option<string> GetNormalizedSimOperator();
    }
}
