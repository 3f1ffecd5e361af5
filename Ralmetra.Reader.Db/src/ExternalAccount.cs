namespace Ralmetra.Reader.Db
{
  using Ralmetra.Core.Comm;

  /// <summary>
  /// Represents a user account from an external account type.
  /// </summary>
  public class ExternalAccount: IItemWithId
  {
    /// <summary>
    /// Creates a new account instance, with the specified username, website domain and authorization token.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="domain">The domain, for which this account is valid.</param>
    /// <param name="authtoken">The auth token, received after login.</param>
    public ExternalAccount( string username, Domain domain, string authtoken )
    {
      this.Username = username;
      this.Domain = domain;
      this.AuthToken = authtoken;
    }

    public ExternalAccount()
    {
    }

    /// <summary>
    /// Stored under the key "ExternalAccount/&lt;Id&gt;.Username" when saved through
    /// SqlKeyValueStore.
    /// </summary>
    public string Username { get; set; }

    public Domain Domain { get; set; }

    public string AuthToken { get; set; }

    /// <summary>
    /// Derived from Domain, so two accounts with the same Domain share one Id and overwrite each
    /// other's stored rows. Reading it with a null Domain throws.
    /// </summary>
    public string Id
    {
      get { return Domain.ToString(); }
    }
  }
}
