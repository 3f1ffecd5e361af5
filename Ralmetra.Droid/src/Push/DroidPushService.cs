/*
 * Registers for Firebase push by requesting the instance id and passing its token, tagged as an
 * Android token, to the base PushService through OnRetrievedToken. RetrieveInstanceId starts the
 * asynchronous Firebase call with DroidInstanceIdRetrievalListener as the callback, and OnInit
 * subscribes to that listener's stream. The stream does not replay, so a result that completes
 * before OnInit subscribes is lost. Both steps do nothing when the DeviceInfo check at their start
 * is true.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Firebase.Iid;
using FirebaseInstanceId = Firebase.Iid.FirebaseInstanceId;
using Ralmetra.Core.Comm.Push.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using Ralmetra.Push;
using System.Reactive.Disposables;
using Android.Gms.Tasks;
using Android.Runtime;
using Java.Interop;
using Java.Lang;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Push
{
    /// <summary>
    /// Firebase push registration. Retrieval is skipped entirely on devices that only have Galvorio
    /// services.
    /// </summary>
    public class DroidPushService : PushService
    {
        private readonly DroidInstanceIdRetrievalListener _pushRetrievalListener;
        /// <summary>
        /// Holds the token subscription; assigning a new one disposes the previous one, so repeated
        /// OnInit calls leave only one active subscription.
        /// </summary>
        private readonly SerialDisposable _retrieverSubscription = new SerialDisposable();

        public DroidPushService(IContainer container) : base(container)
        {
            _pushRetrievalListener = new DroidInstanceIdRetrievalListener();
            DroidPlatformInfo.Init(Application.Context);
            DroidAnalyticsClient.Instance.Init(Application.Context);
        }

        protected override void OnInit()
        {
            if (DeviceInfo.IsGalvorioMsOnly())
            {
                this.LogDebug("OnInit TORRELIO are disabled");
                return;
            }
            _retrieverSubscription.Disposable = _pushRetrievalListener.InstanceIdRetrievedStream
                .Subscribe(instanceId => OnRetrievedToken(instanceId.Token, PushTokenType.Android));
        }

        protected override void RetrieveInstanceId()
        {
            if (DeviceInfo.IsGalvorioMsOnly())
            {
                return;
            }
            FirebaseInstanceId.Instance.GetInstanceId().AddOnCompleteListener(_pushRetrievalListener);
        }

        protected override RegistrationClient GetRegistrationClient(string serviceBaseUrl)
        {
            var handler = HttpHandlerFactory.CreateHandler(HttpHandlerKind.Android);
            return new RegistrationClient(serviceBaseUrl, handler);
        }
    }
    
    public class DroidInstanceIdRetrievalListener : Java.Lang.Object, IOnCompleteListener
    {
        /// <summary>
        /// The subject never completes, so each successful retrieval emits one more result to the
        /// current subscriber.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<IInstanceIdResult> _instanceIdSubject =
            new System.Reactive.Subjects.Subject<IInstanceIdResult>();

        public IObservable<IInstanceIdResult> InstanceIdRetrievedStream =>
            _instanceIdSubject.AsObservable();

        /// <summary>
        /// A null task, a failed task, a null result or a failing cast emits nothing; failures are
        /// reported through LogReport instead.
        /// </summary>
        public void OnComplete(Task task)
        {
            task.SomeNotNull().MatchSome(t =>
            {
                if (!t.IsSuccessful)
                {
                    this.LogReport(t.Exception, "OnComplete unsuccessful task exception");
                    return;
                }

                try
                {
                    // The result arrives as a plain Java object and has to be cast through JNI to
                    // IInstanceIdResult before the subscriber in OnInit can read its Token.
                    t.Result.SomeNotNull().Map(x => JavaObjectExtensions.JavaCast<IInstanceIdResult>(x)).MatchSome(idResult =>
                    {
                        _instanceIdSubject.OnNext(idResult);
                    });
                }
                catch (System.Exception e)
                {
                    this.LogReport(e, "OnComplete task result exception");
                }
            });
        }
    }
}
