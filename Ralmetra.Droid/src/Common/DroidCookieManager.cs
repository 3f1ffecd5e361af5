/*
 * Clears every WebView cookie through Android's CookieManager and exposes the platform's
 * callback-based removal as an awaitable Task. ClearAllCookies hands a ValueCallback wrapping a
 * Subject to RemoveAllCookies, and then awaits the first value that the callback pushes into that
 * subject.
 */
using Android.Webkit;
using Java.Lang;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Optional;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Ralmetra.Droid.Common
{
    public class DroidCookieManager : ICookieManager
    {
        /// <summary>
        /// Java-side callback object: it derives from Java.Lang.Object so Android can invoke it,
        /// and it ignores the reported value, signalling only that removal has completed.
        /// </summary>
        private class ValueCallback : Object, IValueCallback
        {
            private System.IObserver<Unit> _receiveValueObserver;

            public ValueCallback(System.IObserver<Unit> receiveValueObserver)
            {
                _receiveValueObserver = receiveValueObserver;
            }

            public void OnReceiveValue(Object value)
            {
                this.LogDebug($"Value received");
                _receiveValueObserver.OnNext(Unit.Default);
            }
        }

        public async Task ClearAllCookies()
        {
            this.LogDebug($"{nameof(ClearAllCookies)} started");
            var cookieManager = CookieManager.Instance;
            var emitter = new Subject<Unit>();
            var callback = new ValueCallback(emitter);
            cookieManager.SomeNotNull().MatchSome(manager =>
            {
                manager.RemoveAllCookies(callback);
            });

            // The Task finishes only when OnReceiveValue pushes into the emitter, not when
            // RemoveAllCookies returns.
            await emitter.FirstAsync();
            this.LogDebug($"{nameof(ClearAllCookies)} finished");
        }
    }
}
