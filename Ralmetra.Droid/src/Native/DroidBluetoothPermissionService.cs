/*
 * Wraps the Bluetooth permission check and request as observables that run the async call when
 * subscribed. The Essentials status is converted to the Maui status by a cast.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.MainMenu.Settings;
using Xamarin.Essentials;
using MauiPermissionStatus = Microsoft.Maui.ApplicationModel.PermissionStatus;

namespace Ralmetra.Droid.Native
{
	public class DroidBluetoothPermissionService : IBluetoothPermissionService
	{
		public IObservable<MauiPermissionStatus> CheckStatus()
		{
			return Observable.FromAsync(Permissions.CheckStatusAsync<BluetoothPermission>).Select(status => (MauiPermissionStatus)status);
		}

		public IObservable<MauiPermissionStatus> RequestPermission()
		{
			return Observable.FromAsync(Permissions.RequestAsync<BluetoothPermission>).Select(status => (MauiPermissionStatus)status);
		}
	}
}
