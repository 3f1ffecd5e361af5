using System.Reactive.Disposables;
using Ralmetra.Controls.OnBoarding;
using Ralmetra.Mobile.IoC;

namespace Ralmetra
{
    /// <summary>
    /// The onboarding hints of one page, shown through the platform's onboarding service while
    /// Pending is subscribed. A back press first hides a hint that is showing (and is taken by
    /// it); with none showing, the hints still pending stop and the back press is the page's.
    /// </summary>
    public abstract class ViewOnBoardingService : IViewOnBoardingService, IDisposable
    {
        protected ViewOnBoardingService(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            OnBoardingService = container.Resolve<IOnBoardingService>();
        }

        protected IOnBoardingService OnBoardingService { get; }

        protected SerialDisposable Pending { get; } = new SerialDisposable();

        public bool TryDisableHandlingEvent()
        {
            if (OnBoardingService.IsVisible())
            {
                OnBoardingService.HideCurrent();
                return false;
            }
            Pending.Disposable = Disposable.Empty;
            return true;
        }

        public void Dispose()
        {
            Pending.Dispose();
        }
    }
}
