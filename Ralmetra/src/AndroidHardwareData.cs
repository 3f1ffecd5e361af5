using Android.Content;
using Android.OS;
using Android.Telephony;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Reader.Sync.UnlimitedMgmt;

namespace Ralmetra
{
    /// <summary>
    /// The device the unlimited plan's offers are asked for (MainScreenAbonamentFragment's promo
    /// image): its maker, system version, model and the network operator it is on.
    /// </summary>
    public class AndroidHardwareData : IHardwareData
    {
        private readonly Context _context;

        public AndroidHardwareData(Context context)
        {
            _context = context;
        }

        public HardwareData GetHardwareData()
        {
            var telephony = _context?.GetSystemService(Context.TelephonyService) as TelephonyManager;
            return new HardwareData
            {
                Manufacturer = Build.Manufacturer,
                SystemVersion = Build.VERSION.Release,
                DeviceType = Build.Model,
                GSMOperator = telephony?.NetworkOperatorName
            };
        }
    }
}
