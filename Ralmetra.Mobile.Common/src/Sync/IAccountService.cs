/*
 * Logout, both as a blocking call returning a Result and as an observable.
 */
using System;
using System.Net.Http;
using System.Reactive;
using Ralmetra.Mobile.Common.Comm;

namespace Ralmetra.Mobile.Common.Sync
{
    public interface IAccountService
    {
        Result<Unit> Logout();

        IObservable<Result<Unit>> LogoutAsync();
    }
}
