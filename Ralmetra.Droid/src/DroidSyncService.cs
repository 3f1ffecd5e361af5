/*
 * Android implementation of the automatic sync service, exposed as one lazily built instance wired
 * from the app's container. Each sync request is passed to the native sync service only while the
 * app is in the foreground.
 */
using System;
using Ralmetra.Droid.Background;
using Ralmetra.Mobile.IoC;
using Ralmetra.Sync;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Droid
{
	public class DroidSyncService : AutoSyncService
	{
		public static IAutoSyncService Instance => LazyInstance.Value;

		/// <summary>
		/// Built on first access of Instance, so the container must already be populated by then.
		/// </summary>
		private static readonly Lazy<IAutoSyncService> LazyInstance = new Lazy<IAutoSyncService>(() =>
		{
			return new DroidSyncService(IoCContainer.Instance);
		});

		private readonly INativeAppStateService _nativeAppStateService;

		private DroidSyncService(IContainer container) : base(container)
		{
			_nativeAppStateService = container.Resolve<INativeAppStateService>();
		}

		protected override void PerformSync(Mobile.Domain.SyncRequest syncRequest)
		{
			this.LogDebug($"PerformSync for request: {syncRequest}");

			// Background requests are dropped, not queued.
			if (!_nativeAppStateService.IsAppInForeground())
			{
				this.LogTrace($"PerformSync ignore sync request: {syncRequest} app not in foreground");
				return;
			}

			SyncService.Sync(global::Android.App.Application.Context, syncRequest);
		}
	}
}
