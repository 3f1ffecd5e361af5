namespace Ralmetra.Core.Comm.Http.Unlimited
{
    /// <summary>
    /// What the device is, for the offers that depend on it.
    /// </summary>
    public class HardwareData
    {
        public string Manufacturer { get; set; }
        public string SystemVersion { get; set; }
        public string DeviceType { get; set; }
        public string GSMOperator { get; set; }
    }
}
