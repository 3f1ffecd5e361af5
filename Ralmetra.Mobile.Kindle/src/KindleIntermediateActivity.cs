/*
 * Runs a given intent for a result from a short-lived activity and hands the result back as an
 * observable. StartAsync registers a task under a new GUID in a static dictionary, then starts
 * this activity with the real intent, the GUID and the request code as extras. OnCreate launches
 * the real intent once, and OnSaveInstanceState marks it as launched so a recreated instance does
 * not launch it again. OnActivityResult removes the task by GUID, pushes the outcome to its
 * subject and finishes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using Optional;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client.Extensions;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using Xamarin.Essentials;

namespace Ralmetra.Mobile.Kindle
{
    [Activity]
    public class KindleIntermediateActivity : Activity
    {
        private const string WasLaunchedExtra = "was_launched";
        private const string ActualIntentExtra = "actual_intent";
        private const string RequestCodeExtra = "request_code";
        private const string TaskGuidExtra = "task_guid";
        private const int DefaultRequestCode = -1;

        /// <summary>
        /// Static so a task outlives the activity instance; an entry is removed when its result is
        /// delivered. If the process is recreated, this dictionary starts empty, so a late result
        /// finds no task and is dropped.
        /// </summary>
        private static readonly ConcurrentDictionary<string, KindleIntermediateTask> PendingTasks =
            new ConcurrentDictionary<string, KindleIntermediateTask>();

        private Intent _actualIntent;
        private string _taskGuid;
        private int _requestCode;

        public static IObservable<Option<Intent>> StartAsync(Intent intent, int requestCode)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            // Android delivers OnActivityResult only for non-negative request codes, and this
            // method demands strictly positive ones.
            if (requestCode <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(requestCode), "requestCode must be positive value");
            }

            var activity = Platform.CurrentActivity;
            var task = new KindleIntermediateTask();
            // The task is registered before the activity starts so that OnActivityResult can find
            // it. A Subject does not replay values, so only subscribers attached before the result
            // arrives receive it.
            PendingTasks[task.Id] = task;

            var wrappedIntent = new Intent(activity, typeof(KindleIntermediateActivity));
            wrappedIntent.PutExtra(ActualIntentExtra, intent);
            wrappedIntent.PutExtra(TaskGuidExtra, task.Id);
            wrappedIntent.PutExtra(RequestCodeExtra, requestCode);

            activity.StartActivityForResult(wrappedIntent, requestCode);

            return task.Stream.AsObservable();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Saved state takes precedence, so a recreated activity reads the flag written by
            // OnSaveInstanceState. With neither bundle present the activity simply finishes.
            var extras = (savedInstanceState ?? Intent?.Extras).SomeNotNull();

            extras.Match(
                bundle =>
                {
                    bool wasLaunched = bundle.GetBoolean(WasLaunchedExtra);
                    _actualIntent = bundle.GetParcelable(ActualIntentExtra) as Intent;
                    _taskGuid = bundle.GetString(TaskGuidExtra);
                    _requestCode = bundle.GetInt(RequestCodeExtra, DefaultRequestCode);

                    if (wasLaunched)
                    {
                        // start activity has been already launched. we can ignore irrelevant OnCreate call
                        return;
                    }

                    // Reached only on first creation; a missing request code falls back to -1.
                    StartActivityForResult(_actualIntent, _requestCode);
                },
                Finish);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Marks the real intent as already launched, so OnCreate on a recreated instance waits
            // for the pending result instead of opening a second picker.
            outState.PutBoolean(WasLaunchedExtra, true);
            outState.PutParcelable(ActualIntentExtra, _actualIntent);
            outState.PutString(TaskGuidExtra, _taskGuid);
            outState.PutInt(RequestCodeExtra, _requestCode);
            
            base.OnSaveInstanceState(outState);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The task is removed while it is looked up, so each task receives at most one value.
            // When no task is found nothing is emitted, but the activity still finishes.
            GetIntermediateTask(_taskGuid)
                .MatchSome(task =>
                {
                    // A cancelled pick is reported as None rather than as an error. A
                    // non-cancelled result with null data also becomes None through SomeNotNull.
                    if (resultCode == Result.Canceled)
                    {
                        task.Stream.OnNext(Option.None<Intent>());
                        return;
                    }

                    try
                    {
                        task.Stream.OnNext(data.SomeNotNull());
                    }
                    catch (Exception e)
                    {
                        // Subject.OnNext calls observers synchronously, so an exception thrown by
                        // a subscriber while handling the value is sent back to the stream as
                        // OnError.
                        task.Stream.OnError(e);
                    }
                });

            Finish();
        }

        /// <summary>
        /// A null or empty GUID gives None. TryRemove leaves task null when the key is absent, and
        /// SomeNotNull turns that into None.
        /// </summary>
        private static Option<KindleIntermediateTask> GetIntermediateTask(string taskGuid)
        {
            if (string.IsNullOrEmpty(taskGuid))
            {
                return Option.None<KindleIntermediateTask>();
            }

            PendingTasks.TryRemove(taskGuid, out KindleIntermediateTask task);

            return task.SomeNotNull();
        }

        private class KindleIntermediateTask
        {
            public KindleIntermediateTask()
            {
                Id = Guid.NewGuid().ToString();
                Stream = new Subject<Option<Intent>>();
            }

            public string Id { get; }

            public ISubject<Option<Intent>> Stream { get; }
        }
    }
}
