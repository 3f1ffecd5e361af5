/*
 * Exposes one shared scheduler provider, created lazily on first access to Instance, whose
 * TaskPool property returns the default task pool scheduler.
 */
namespace Ralmetra.Kindle.Common
{
    using System;
    using System.Reactive.Concurrency;

    public sealed class ScheduleProvider : IScheduleProvider
    {
        private ScheduleProvider()
        {
        }

        public static IScheduleProvider Instance => LazyInstance.Value;

        public IScheduler TaskPool => TaskPoolScheduler.Default;

        private static readonly Lazy<IScheduleProvider> LazyInstance =

            new Lazy<IScheduleProvider>(() => new ScheduleProvider());
    }
}
