/*
 * Navigation-test view models that count how often each Prism lifecycle hook is called.
 * TestViewModel counts navigation from and to, initialisation, destruction and disposal.
 * ExceptionTestViewModel throws whenever it is navigated to, and
 * ApplicationLifecycleAwareTestViewModel also counts resume, sleep and changes of active state.
 * Tests read these counters to check which hooks the navigation code called and how many times.
 */
using System;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Prism.AppModel;
using Prism.Navigation;

namespace Ralmetra.Tests.Navigation;

public class TestViewModels
{
    public class TestViewModel : ViewModelBase, IDisposable
    {
        public int NavigatedFromCalledCount { get; private set; }
        public int NavigatedToCalledCount { get; private set; }
        public int InitializeCalledCount { get; private set; }
        public int DestroyCalledCount { get; private set; }
        public int DisposeCalledCount { get; private set; }

        #region Overrides of ViewModelBase

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Each override increments its counter before calling the base method, so the count
            // records the call even if the base method throws.
            NavigatedFromCalledCount++;
            base.OnNavigatedFrom(parameters);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            NavigatedToCalledCount++;
            base.OnNavigatedTo(parameters);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            InitializeCalledCount++;
            base.Initialize(parameters);
        }

        public override void Destroy()
        {
            DestroyCalledCount++;
            base.Destroy();
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Dispose only increments its counter and does no other work.
        /// </summary>
        public void Dispose() => DisposeCalledCount++;

        #endregion

        #endregion
    }

    public class ExceptionTestViewModel : TestViewModel
    {
        #region Overrides of TestViewModel

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Throws before counting or calling the base method, so NavigatedToCalledCount stays
            // at zero for this type and tests can check how navigation code handles a hook that
            // fails.
            throw new Exception();
        }

        #endregion
    }

    public class ApplicationLifecycleAwareTestViewModel : TestViewModel, IApplicationLifecycleAware, IActiveAware
    {
        public int OnResumeCalledCount { get; private set; }
        public int OnSleepCalledCount { get; private set; }
        public int OnBecomeActiveCalledCount { get; private set; }
        public int OnBecomeInactiveCalledCount { get; private set; }

        #region Implementation of IApplicationLifecycleAware

        public void OnResume() => OnResumeCalledCount++;

        public void OnSleep() => OnSleepCalledCount++;

        #endregion

        #region Implementation of IActiveAware

        public void OnBecomeActive() => OnBecomeActiveCalledCount++;

        public void OnBecomeInactive() => OnBecomeInactiveCalledCount++;

        #endregion
    }
}
