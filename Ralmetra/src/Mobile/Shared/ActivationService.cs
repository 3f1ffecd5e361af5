/*
 * Runs account sign-in and sign-up against the reader's Activation routines on background tasks
 * and publishes each outcome to subscribers. Both operations take the same lock, so only one
 * activation runs at a time. Each sets IsSigningIn or IsSigningUp for its duration, and InProgress
 * reports either flag. Each kind of result goes to its own subject. External sign-ins are pushed
 * in through NotifyExternalSignIn, and ObserveActivationResult merges all three streams.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Sync;

namespace Ralmetra.Mobile.Shared
{
    public class ActivationService : IActivationService
    {
        private readonly ILogService _logService;

        private string Tag
        {
            get { return GetType().ToString(); }
        }

        /// <summary>
        /// Receives only results reported from outside via NotifyExternalSignIn; the other two
        /// subjects are fed only by SignInAsync and SignUpAsync.
        /// </summary>
        private readonly ISubject<Mobile.Common.Sync.ActivationResult> _externalSignInResultSubject =
            new Subject<Mobile.Common.Sync.ActivationResult>();

        private readonly ISubject<Mobile.Common.Sync.ActivationResult> _signInResultSubject =
            new Subject<Mobile.Common.Sync.ActivationResult>();

        private readonly ISubject<Mobile.Common.Sync.ActivationResult> _signUpResultSubject =
            new Subject<Mobile.Common.Sync.ActivationResult>();

        /// <summary>
        /// Shared by sign-in and sign-up, so a sign-up waits while a sign-in holds it, and the
        /// reverse.
        /// </summary>
        private readonly object _activationLock = new object();

        public ActivationService(ILogService logService)
        {
            _logService = logService;
        }

        public bool InProgress => IsSigningUp || IsSigningIn;

        public bool IsSigningIn { get; private set; }

        public bool IsSigningUp { get; private set; }

        public Task<Mobile.Common.Sync.ActivationResult> SignInAsync(string login, string password)
        {
            _logService.Debug(Tag, "SignInAsync started");

            // The work runs on a task from Task.Factory.StartNew; the debug line above is logged
            // on the caller's thread before that task starts.
            return Task.Factory.StartNew(() =>
            {
                _logService.Debug(Tag, "SignInAsync task started");

                lock (_activationLock)
                {
                    IsSigningIn = true;
                    var result = true;
                    string message = null;

                    // When the configuration already reports a logged-in user, Activate is skipped
                    // and the result is success with a null message; for example, a second call
                    // after a successful sign-in yields (true, null).
                    if (!Config.Instance.IsLoggedInRalmetra)
                    {
                        try
                        {
                            result = Activation.Activate(login, password, out message);
                        }
                        finally
                        {
                            IsSigningIn = false;
                        }
                    }

                    // If Activate throws, no result is published; the returned task carries the
                    // exception.
                    IsSigningIn = false;

                    var activationResult = new Mobile.Common.Sync.ActivationResult(result, message);

                    // OnNext runs while the lock is still held, so subscribers execute
                    // synchronously on this task's thread before the lock is released and the task
                    // completes.
                    _signInResultSubject.OnNext(activationResult);
                    return activationResult;
                }
            });
        }

        public Task<Mobile.Common.Sync.ActivationResult> SignUpAsync(string login, string email,
            string password, bool acceptBookMole, bool acceptNewsletter)
        {
            _logService.Debug(Tag, "SignUpAsync started");

            return Task.Factory.StartNew(() =>
            {
                _logService.Debug(Tag, "SignUpAsync task started");

                lock (_activationLock)
                {
                    IsSigningUp = true;
                    string message = null;
                    var result = true;

                    // Same shortcut as sign-in: an already logged-in configuration skips Register
                    // and reports success with no message.
                    if (!Config.Instance.IsLoggedInRalmetra)
                    {
                        try
                        {
                            result = Activation.Register(login, password, email, acceptBookMole, acceptNewsletter, out message);
                        }
                        finally
                        {
                            IsSigningUp = false;
                        }
                    }

                    IsSigningUp = false;

                    var activationResult = new Mobile.Common.Sync.ActivationResult(result, message);

                    _signUpResultSubject.OnNext(activationResult);
                    return activationResult;
                }
            });
        }

        /// <summary>
        /// Publishes a sign-in that happened outside this service to subscribers of
        /// ObserveExternalSignInResult and ObserveActivationResult; it does not touch the lock or
        /// the progress flags.
        /// </summary>
        public void NotifyExternalSignIn(Mobile.Common.Sync.ActivationResult activationResult)
        {
            _externalSignInResultSubject.OnNext(activationResult);
        }

        public IObservable<Mobile.Common.Sync.ActivationResult> ObserveActivationResult()
        {
            // Subscribers see results from all three sources in arrival order, and the merged
            // stream is built anew on each call. AsObservable hides the subjects, so callers
            // cannot push values into them.
            return Observable.Merge(ObserveExternalSignInResult(), ObserveSignInResult(), ObserveSignUpResult());
        }

        public IObservable<Mobile.Common.Sync.ActivationResult> ObserveExternalSignInResult()
        {
            return _externalSignInResultSubject.AsObservable();
        }

        public IObservable<Mobile.Common.Sync.ActivationResult> ObserveSignInResult()
        {
            return _signInResultSubject.AsObservable();
        }

        public IObservable<Mobile.Common.Sync.ActivationResult> ObserveSignUpResult()
        {
            return _signUpResultSubject.AsObservable();
        }
    }
}
