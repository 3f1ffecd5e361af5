using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Handlers.Viewer
{
    /// <summary>
    /// A pinch in the reader (an event T): the reader's font size takes one step, on the UI
    /// thread, while the settings allow it.
    /// </summary>
    public abstract class FontSizeHandler<T> : EventsHubHandler<T>
    {
        private readonly IContainer _container;

        protected FontSizeHandler(IContainer container)
            : base(container == null ? throw new ArgumentNullException(nameof(container)) : SchedulerKind.UiScheduler)
        {
            _container = container;
        }

        protected void Step(Func<IReaderSettings, bool> canStep, Action<IReaderSettings> step) =>
            _container.Resolve<IRealmFactory>().UseRepository<ISettingsRepository>(settings =>
            {
                var reader = settings.Reader;
                if (canStep(reader))
                {
                    step(reader);
                }
            });
    }
}
