using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.Utils.Client;
using static Ralmetra.Mobile.Common.Events.SynchronizeEvents;

namespace Ralmetra.Sync
{
    /// <summary>
    /// Keeps the preparing-content errors of the sync until one of the screens has shown them: each
    /// new subscriber first gets the errors not yet handled, then the new ones; an error equal to
    /// one still pending (same publication and file) is not published again.
    /// </summary>
    public class PreparingContentErrorService : IPreparingContentErrorService
    {
        private static readonly Lazy<PreparingContentErrorService> LazyInstance =
            new Lazy<PreparingContentErrorService>(() => new PreparingContentErrorService());

        private readonly object _sync = new object();
        private readonly List<PreparingContentError> _pending = new List<PreparingContentError>();
        private readonly ISubject<PreparingContentError> _errors = new Subject<PreparingContentError>();

        public static IPreparingContentErrorService Instance => LazyInstance.Value;

        private PreparingContentErrorService()
        {
            EventsHub.EventsStream<PreparingContentError>().Subscribe(OnError);
        }

        public IObservable<PreparingContentError> ErrorStream => Observable.Defer(() =>
        {
            PreparingContentError[] pending;
            lock (_sync)
            {
                pending = _pending.ToArray();
            }

            return pending.ToObservable().Concat(_errors);
        });

        public void ErrorHandled(PreparingContentError error)
        {
            if (error == null) throw new ArgumentNullException(nameof(error));

            lock (_sync)
            {
                _pending.RemoveAll(e => IsSame(e, error));
            }
        }

        private void OnError(PreparingContentError error)
        {
            lock (_sync)
            {
                if (_pending.Any(e => IsSame(e, error)))
                {
                    return;
                }

                _pending.Add(error);
            }

            _errors.OnNext(error);
        }

        private static bool IsSame(PreparingContentError one, PreparingContentError other) =>
            one.PublicationLocalId == other.PublicationLocalId && one.FileIndex == other.FileIndex;
    }
}
