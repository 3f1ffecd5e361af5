using System;
using System.Reactive.Linq;
using Ralmetra.MainMenu.Settings;
using Xamarin.Essentials;

namespace Ralmetra.Droid.Native
{
	public class DroidBluetoothPermissionService : IBluetoothPermissionService
	{
		public IObservable<PermissionStatus> CheckStatus()
		{
			// FromAsync defers the check until subscription and runs it again for each subscriber.
			return Observable.FromAsync(Permissions.CheckStatusAsync<BluetoothPermission>);
		}

		public IObservable<PermissionStatus> RequestPermission()
		{
			// Like CheckStatus, each subscription triggers a new request prompt.
			return Observable.FromAsync(Permissions.RequestAsync<BluetoothPermission>);
		}
	}
}
