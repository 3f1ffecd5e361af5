namespace Ralmetra.Core.Comm.Enums
{
    /// <summary>
    /// Response types compared against Packet.Type, which is a short.
    /// </summary>
    public static class CommandLookup
    {
        public const short UnlimitedActivationResponse = (short)Commands.UNLIMITED_ACTIVATION_OK;
        public const short UnlimitedAuthResponse = (short)Commands.UNLIMITED_LOGIN_OK;
    }
}
