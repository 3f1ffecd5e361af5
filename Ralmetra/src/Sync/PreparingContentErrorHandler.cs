using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Mobile.IoC;
using static Ralmetra.Mobile.Common.Events.SynchronizeEvents;

namespace Ralmetra.Sync
{
    /// <summary>
    /// Base of the platform's handler of preparing-content errors: from Init on, every error of the
    /// PreparingContentErrorService is shown by ShowMessage, which marks it handled once shown.
    /// </summary>
    public abstract class PreparingContentErrorHandler : IPreparingContentErrorHandler
    {
        private readonly SerialDisposable _subscription = new SerialDisposable();

        protected PreparingContentErrorHandler(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            PreparingContentErrorService = container.Resolve<IPreparingContentErrorService>();
        }

        protected IPreparingContentErrorService PreparingContentErrorService { get; }

        public void Init()
        {
            _subscription.Disposable = PreparingContentErrorService.ErrorStream
                .ObserveOnUI()
                .Subscribe(ShowMessage);
        }

        public abstract void ShowMessage(PreparingContentError error);
    }
}
