/*
 * Routes every scheduler the provider exposes to one shared TestScheduler, so tests drive all
 * scheduled work, UI or background, by advancing virtual time on Schedule.
 */
using System;
using System.Reactive.Concurrency;
using Ralmetra.Core.Utils.Client;
using Microsoft.Reactive.Testing;

namespace Ralmetra.Mobile.Tests.Utils
{
    public sealed class TestScheduleProvider : IScheduleProvider
    {
        public IScheduler CurrentThread => Schedule;
        public IScheduler UiScheduler => Schedule;
        public IScheduler Immediate => Schedule;
        public IScheduler NewThread => Schedule;
        public IScheduler TaskPool => Schedule;

        public TestScheduler Schedule { get; }

        /// <summary>
        /// One lazily created instance serves every caller, so its scheduler's clock and queued
        /// work persist between tests that use it.
        /// </summary>
        private static readonly Lazy<TestScheduleProvider> LazyInstance = new Lazy<TestScheduleProvider>(() => new TestScheduleProvider());
        public static TestScheduleProvider Instance => LazyInstance.Value;

        private TestScheduleProvider()
        {
            Schedule = new TestScheduler();
        }
    }
}
