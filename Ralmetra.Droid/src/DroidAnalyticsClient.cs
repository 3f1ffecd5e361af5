/*
 * Sends the app's analytics to Firebase on Android, as a process-wide lazy singleton built on the
 * shared AnalyticsClient. Init must run before anything reaches Firebase. Until then the Firebase
 * option is empty, and events and screen names only go through the base class. An activity
 * registered by SetActivity is kept so that screen names can be tied to it, and ClearActivity
 * drops it again. Event parameters are converted into an Android Bundle, slot by slot according to
 * each value's type, before they are logged.
 */
using Android.App;
using Android.OS;
using Firebase.Analytics;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Common;
using Ralmetra.Mobile.Analytics;
using Optional;
using Optional.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Context = Android.Content.Context;


namespace Ralmetra.Droid {
    public class DroidAnalyticsClient : AnalyticsClient, IDroidAnalyticsClient {
        public static IDroidAnalyticsClient Instance => LazyInstance.Value;

        /// <summary>
        /// Lazy's default thread-safe mode builds the instance once, even when several threads read
        /// Instance at the same time.
        /// </summary>
        private static readonly Lazy<IDroidAnalyticsClient> LazyInstance = new Lazy<IDroidAnalyticsClient>(
            () => new DroidAnalyticsClient());

        /// <summary>
        /// Stays empty until SetActivity runs and is emptied again by ClearActivity. Screen names
        /// only go to Firebase while it holds an activity.
        /// </summary>
        private Option<Activity> _activity;
        /// <summary>
        /// Empty until Init runs, and every Firebase call is skipped while it is empty.
        /// </summary>
        private Option<FirebaseAnalytics> _firebaseAnalytics;
        /// <summary>
        /// Guards the writes to _activity made by SetActivity and ClearActivity.
        /// </summary>
        private readonly object _sync = new object();

        public void Init(Context context) {
            if (context is null) {
                throw new ArgumentNullException(nameof(context));
            }
            this.LogDebug("Init");
            InitFirebase(context);
            InitGalvorio(context);
        }

        private void InitFirebase(Context context) {
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(context).SomeNotNull();
        }

        /// <summary>
        /// On Galvorio-only devices this only logs; no TORRELIO analytics is set up.
        /// </summary>
        private void InitGalvorio(Context context) {
            if (!DroidDeviceInfo.Instance.IsGalvorioMsOnly()) {
                return;
            }
            this.LogDebug("InitGalvorio TORRELIO are disabled");
        }

        public void SetActivity(Activity activity) {
            if (activity is null) {
                throw new ArgumentNullException(nameof(activity));
            }
            lock (_sync) {
                this.LogDebug($"{nameof(SetActivity)} activity={activity}");
                _activity = activity.SomeNotNull();
            }
        }

        public void ClearActivity(Activity activity) {
            if (activity is null) {
                throw new ArgumentNullException(nameof(activity));
            }
            lock (_sync) {
                // Clears only when the stored activity is the very object passed in. A clear from
                // an activity that has already been replaced therefore leaves the newer one in
                // place.
                _activity
                    .Where(local => ReferenceEquals(local, activity))
                    .MatchSome(_ => {
                        _activity = Option.None<Activity>();
                    });
            }
        }

        protected override void LogEvent(string name, IDictionary<string, object> parameters) {
            // The base class handles the event first. The Firebase copy is built afterwards and
            // sent only when Init has run.
            base.LogEvent(name, parameters);
            var bundle = CreateEventBundle(parameters);
            _firebaseAnalytics.MatchSome(analytics => {
                analytics.LogEvent(name, bundle);
            });
        }

        private Bundle CreateEventBundle(IDictionary<string, object> parameters) {
            var bundle = new Bundle();
            foreach ((string key, object value) in parameters) {
                PutIntoBundle(bundle, key, value);
            }
            return bundle;
        }

        /// <summary>
        /// Each supported value type goes into its typed Bundle slot. An empty Option or a null
        /// value leaves the key out. Strings pass through TrimStringValue, including each entry of
        /// a string list, and any other type is stored as its ToString text. For example, an
        /// Option&lt;int&gt; holding 5 becomes PutInt(key, 5), while a Guid is stored as a string.
        /// </summary>
        private void PutIntoBundle(Bundle bundle, string key, object value) {
            switch (value) {
                case bool x:
                    bundle.PutBoolean(key, x);
                    break;
                case Option<bool> x:
                    x.MatchSome(x => bundle.PutBoolean(key, x));
                    break;
                case float x:
                    bundle.PutFloat(key, x);
                    break;
                case Option<float> x:
                    x.MatchSome(x => bundle.PutFloat(key, x));
                    break;
                case double x:
                    bundle.PutDouble(key, x);
                    break;
                case Option<double> x:
                    x.MatchSome(x => bundle.PutDouble(key, x));
                    break;
                case int x:
                    bundle.PutInt(key, x);
                    break;
                case Option<int> x:
                    x.MatchSome(x => bundle.PutInt(key, x));
                    break;
                case int[] x:
                    bundle.PutIntArray(key, x);
                    break;
                case long x:
                    bundle.PutLong(key, x);
                    break;
                case Option<long> x:
                    x.MatchSome(x => bundle.PutLong(key, x));
                    break;
                case long[] x:
                    bundle.PutLongArray(key, x);
                    break;
                case short x:
                    bundle.PutShort(key, x);
                    break;
                case Option<short> x:
                    x.MatchSome(x => bundle.PutShort(key, x));
                    break;
                case short[] x:
                    bundle.PutShortArray(key, x);
                    break;
                case string x:
                    bundle.PutString(key, TrimStringValue(x));
                    break;
                case Option<string> x:
                    x.MatchSome(x => bundle.PutString(key, TrimStringValue(x)));
                    break;
                // String arrays also match here, because they implement IList<string>, and are
                // stored as a string array list.
                case IList<string> x:
                    bundle.PutStringArrayList(key, x.Select(TrimStringValue).ToList());
                    break;
                case null:
                    this.LogDebug($"{nameof(PutIntoBundle)}: key={key} is null, skipping");
                    break;
                default:
                    bundle.PutString(key, TrimStringValue(value.ToString()));
                    break;
            }
        }

        public override void SetScreenName(string name) {
            if (name is null) {
                throw new ArgumentNullException(nameof(name));
            }
            base.SetScreenName(name);
            SetFirebaseScreenName(name);
        }

        /// <summary>
        /// Needs both the Firebase instance from Init and an activity from SetActivity. Item1 is
        /// the analytics instance and Item2 the activity; passing null as the class override leaves
        /// Firebase to choose the screen class.
        /// </summary>
        private void SetFirebaseScreenName(string name) {
            _firebaseAnalytics
                .Merge(_activity)
                .MatchSome(x => {
                    x.Item1.SetCurrentScreen(x.Item2, name, null);
                });
        }
    }
}
