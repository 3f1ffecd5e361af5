namespace Ralmetra.Core.Comm.Http.Unlimited
{
    /// <summary>
    /// A subscription call whose answer depends on the device; the hardware data travel as
    /// arguments.
    /// </summary>
    public abstract class HardwareSpecificReq : AbstractUnlimitedRequest
    {
        public const string ARG_MANUFACTURER = "man";
        public const string ARG_SYSTEM_VERSION = "sys";
        public const string ARG_DEVICE_TYPE = "type";
        public const string ARG_GSM_OPERATOR = "gsm";

        protected HardwareSpecificReq(string host, string path) : base(host, path)
        {
        }

        public HardwareData HardwareInfo
        {
            get
            {
                return new HardwareData
                {
                    Manufacturer = GetQueryArg<string>(ARG_MANUFACTURER),
                    SystemVersion = GetQueryArg<string>(ARG_SYSTEM_VERSION),
                    DeviceType = GetQueryArg<string>(ARG_DEVICE_TYPE),
                    GSMOperator = GetQueryArg<string>(ARG_GSM_OPERATOR)
                };
            }
            set
            {
                SetQueryArg(ARG_MANUFACTURER, value?.Manufacturer);
                SetQueryArg(ARG_SYSTEM_VERSION, value?.SystemVersion);
                SetQueryArg(ARG_DEVICE_TYPE, value?.DeviceType);
                SetQueryArg(ARG_GSM_OPERATOR, value?.GSMOperator);
            }
        }
    }
}
