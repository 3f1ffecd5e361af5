/*
 * Declares sign-in and sign-up, both asynchronous, with flags showing which is running.
 * Observables report activation, external, sign-in and sign-up results, and external sign-ins are
 * fed in through NotifyExternalSignIn.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Common.Sync
{
    public interface IActivationService
    {
        bool InProgress
        {
            get;
        }

        bool IsSigningIn
        {
            get;
        }

        bool IsSigningUp
        {
            get;
        }

        Task<ActivationResult> SignInAsync(string login, string password);
        /// <summary>
        /// acceptZenteTra and acceptNewsletter are separate consent flags.
        /// </summary>
        Task<ActivationResult> SignUpAsync(string login, string email, string password, bool acceptZenteTra, bool acceptNewsletter);

        void NotifyExternalSignIn(ActivationResult activationResult);

        IObservable<ActivationResult> ObserveActivationResult();

        IObservable<ActivationResult> ObserveExternalSignInResult();

        IObservable<ActivationResult> ObserveSignInResult();

        IObservable<ActivationResult> ObserveSignUpResult();
    }
}
