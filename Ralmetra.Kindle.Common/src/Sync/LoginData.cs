using System;

namespace Ralmetra.Kindle.Common.Sync
{
    /// <summary>Credentials for a session with the sync service (the password as the database stores it).</summary>
    public sealed class LoginData
    {
        public LoginData(string login, string password)
        {
            Login = login ?? throw new ArgumentNullException(nameof(login));
            Password = password ?? throw new ArgumentNullException(nameof(password));
        }

        public string Login { get; }
        public string Password { get; }

        public override string ToString() => Login;
    }
}
