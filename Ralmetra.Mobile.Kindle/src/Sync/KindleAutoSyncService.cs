using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Kindle.Sync.Events;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Kindle.Sync
{
	/// <summary>
	/// Runs what the app asks of the reader: each Kindle sync request goes to the Kindle sync manager
	/// (off the UI thread), each transfer request to the platform's KindleTransferService, which
	/// copies and deletes the books on the device.
	/// </summary>
	internal class KindleAutoSyncService : IKindleAutoSyncService
	{
		private readonly IContainer _container;
		private readonly object _sync = new object();
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		private volatile bool _isInitialized;

		public KindleAutoSyncService(IContainer container)
		{
			_container = container ?? throw new ArgumentNullException(nameof(container));
		}

		public void Init()
		{
			// As in KindleConnectionHandler.Init: only the first call subscribes, so a request is
			// never run twice.
			lock (_sync)
			{
				if (_isInitialized)
				{
					return;
				}

				_isInitialized = true;

				// The sync manager is resolved when a request comes, not at Init.
				_container.Resolve<IKindleSyncRequestService>().SyncRequestedStream
					.ObserveOnTask()
					.SelectMany(request => _container.Resolve<IKindleSyncManager>().Synchronize(request))
					.Subscribe()
					.DisposeWith(_subscriptions);
				EventsHub.EventsStream<KindleSyncEvents.TransferRequested>()
					.Subscribe(requested => KindleTransferService.Transfer(Android.App.Application.Context, requested.Request))
					.DisposeWith(_subscriptions);
			}
		}
	}
}
