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
        Option<string> GetNormalizedSimOperator();
    }
}
