using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Core.Comm;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Sync;

public interface IUserManager
{
    bool IsSignedInWithRalmetra { get; }

    bool IsSignedInWithTalvoZo { get; }

    bool IsSignedInWithPlay { get; }

    bool IsSignedInWithPolkomtel { get; }

    /// <summary>
    /// Kept alongside the per-provider flags, which cover several separate sign-in providers.
    /// </summary>
    bool IsSignedIn { get; }

    IObservable<bool> OperationInProgress { get; }

    IObservable<bool> LogoutInProgress { get; }

    /// <summary>
    /// Sign-in and registration calls return nothing; their outcome arrives on these streams.
    /// </summary>
    IObservable<Option<SignInData, SingInError>> LoginResultStream { get; }

    IObservable<Option<SignInData, SingInError>> RegisterResultStream { get; }

    /// <summary>
    /// Handles singing-up user to the library;
    /// it uses the data from <see cref="RegistrationData"/>
    /// </summary>
    /// <param name="data">RegistrationData</param>
    /// <param name="signInData">SignInData</param>
    void SignUp(RegistrationData data, SignInData signInData);

    /// <summary>
    /// Handles singing-in user to the library;
    /// it uses the data from <see cref="RegistrationData"/>
    /// </summary>
    /// <param name="login">Login</param>
    /// <param name="password">Password</param>
    /// <param name="signInData">SignInData</param>
    void Login(string login, string password, SignInData signInData);

    /// <summary>
    /// This overload reports its result on LoginResultStream.
    /// </summary>
    void LoginWithToken(string token, Ralmetra.Core.Comm.Domain domain, SignInData signInData, Option<string> userName);

    /// <summary>
    /// Request user logout asynchronously.
    /// </summary>
    /// <returns>Task</returns>
    IObservable<Option<Unit, LogoutError>> Logout();

    /// <summary>
    /// Tries logging in with already stored data
    /// </summary>
    /// <returns>Login Check Result</returns>
    Task<Option<ResolverResponse, SingInError>> TryLogin();

    /// <summary>
    /// This overload returns its error directly; None means the sign-in succeeded.
    /// </summary>
    Option<SingInError> LoginWithToken(string token, Ralmetra.Core.Comm.Domain domain, Option<string> userName);

    /// <summary>
    /// The caller supplies the configuration and connection used for the merge.
    /// </summary>
    void MergeAccounts(Ralmetra.Core.Comm.Domain targetDomain, string login, string password, IAppConfig appConfig, IExtendedCoreConnection connection);
}
