namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>A Kindle the sync service registered for the user.</summary>
    public sealed class RegisteredKindle
    {
        public RegisteredKindle(string serialNumber, long id, LoginData login)
        {
            SerialNumber = serialNumber;
            Id = id;
            Login = login;
        }

        public string SerialNumber { get; }
        public long Id { get; }
        public LoginData Login { get; }

        public override string ToString() => $"{SerialNumber} [{Id}]";
    }
}
