using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Common;
using Android.OS;
using Android.Telephony;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Exceptions;
using Ralmetra.Mobile.Common;
using Optional;
using Xamarin.Essentials;

namespace Ralmetra.Droid.Common
{
	public class DroidDeviceInfo : IDeviceInfo
	{
		private const string EmulatorOperator = "Android";

		private static readonly IList<string> EmulatorPhoneNumbers = new List<string>
		{
			"15555215554",
			"15555215556",
			"15555215558",
			"15555215560",
			"15555215562",
			"15555215564",
			"15555215566",
			"15555215568",
			"15555215570",
			"15555215572",
			"15555215574",
			"15555215576",
			"15555215578",
			"15555215580",
			"15555215582",
			"15555215584",
			"15555218135"
		};

		private static readonly IList<string> EmulatorDeviceIds = new List<string>
		{
			"000000000000000",
			"e21833235b6eef10"
		};
		
		private static readonly IList<string> EmulatorSubscriberIds = new List<string>
		{
			"310260000000000",
			"310270000000000"
		};
		
		private static readonly Lazy<IDeviceInfo> InstanceLazy = new Lazy<IDeviceInfo>(() => new DroidDeviceInfo());
		private static readonly Lazy<string> ManufacturerLazy = new Lazy<string>(() => Build.Manufacturer);
		private static readonly Lazy<string> ModelLazy = new Lazy<string>(() => Build.Model);

		public static IDeviceInfo Instance => InstanceLazy.Value;
		
		private Option<bool> _isEmulator = Option.None<bool>();

		private DroidDeviceInfo()
		{
		}

		public async Task<Option<bool>> IsEmulator()
		{
			try
			{
				return await _isEmulator.MatchAsync(isEmulator => _isEmulator, async () =>
				{
					var telephonyManager = (TelephonyManager) Application.Context.GetSystemService(Application.TelephonyService);

					var readPhoneStatePermissionGranted =
						await Permissions.CheckStatusAsync<Permissions.Phone>() == PermissionStatus.Granted;

					var canCheckCountryIso = Build.VERSION.SdkInt < BuildVersionCodes.Q;
					var canCheckPhoneNumber = Build.VERSION.SdkInt <= BuildVersionCodes.Q;
					var canCheckSerial = readPhoneStatePermissionGranted && canCheckCountryIso || Build.VERSION.SdkInt < BuildVersionCodes.O;

					var isEmulator = CheckBuild(canCheckSerial) ||
									(readPhoneStatePermissionGranted && canCheckPhoneNumber && CheckPhoneNumber(telephonyManager)) ||
									(readPhoneStatePermissionGranted && canCheckCountryIso && CheckSubscriberId(telephonyManager)) ||
									(readPhoneStatePermissionGranted && canCheckCountryIso && CheckDeviceId(telephonyManager)) ||
									CheckOperatorName(telephonyManager);

					if (isEmulator)
					{
						var deviceId = readPhoneStatePermissionGranted && canCheckCountryIso ? GetDeviceId(telephonyManager) : Option.None<string>();
						this.LogReport(new Exception("Emulator detected"), $"Emulator detected with deviceId {deviceId}");
					}
					
					_isEmulator = Option.Some(isEmulator);

					return _isEmulator;
				});
			}
			catch (Exception e)
			{
				this.LogReport(e, "Error in IsEmulator");
				_isEmulator = Option.None<bool>();
				return _isEmulator;
			}
		}

		public bool IsGalvorioMsOnly()
		{
			var isGalvorioPhone = Manufacturer.SomeNotNull().Map(m => string.Compare(m, "GALVORIO", StringComparison.InvariantCultureIgnoreCase) == 0).ValueOr(false);
			var servicesAvailable = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context) == ConnectionResult.Success;
			return isGalvorioPhone && !servicesAvailable;
		}

		public string RuntimePlatform => EmulatorOperator;

		public string Manufacturer => ManufacturerLazy.Value;
		
		public string Model => ModelLazy.Value;

		/// <summary>
		/// Checks build flags, virtual devices, google sdk could define emulator
		/// </summary>
		private bool CheckBuild(bool canCheckSerial)
		{
			this.LogDebug($"CheckBuild board={Build.Board} bootloader={Build.Bootloader} brand={Build.Brand} " +
						  $"fingerprint={Build.Fingerprint} hardware={Build.Hardware} manufacturer={Manufacturer} " +
						  $"model={Model} product={Build.Product}");
			
			return Build.Brand.StartsWith("generic") && Build.Device.StartsWith("generic") 
			    || Build.Fingerprint.StartsWith("generic")
			    || Build.Hardware.Contains("goldfish")
			    || Build.Hardware.Contains("ranchu")
			    || Build.Hardware.Contains("vbox86")
			    || Build.Hardware.Contains("nox")
				|| Model.Contains("google_sdk")
			    || Model.Contains("Emulator")
			    || Model.Contains("Android SDK built for x86")
			    || Model.ToLower().Contains("droid4x")
			    || Manufacturer.Contains("Genymotion")
			    || Build.Product.Contains("sdk_google")
			    || Build.Product.Contains("google_sdk")
			    || Build.Product.Contains("sdk")
			    || Build.Product.Contains("sdk_x86")
			    || Build.Product.Contains("vbox86p")
			    || Build.Product.Contains("emulator")
				|| Build.Product.Contains("simulator")
				|| Build.Product.Contains("nox")
				|| Build.Bootloader.Contains("nox")
				|| Build.Board.Contains("nox")
			    || canCheckSerial && CheckSerial("nox");
		}
		
		/// <summary>
		/// Checks the phone number for known emulator values
		/// </summary>
		private bool CheckPhoneNumber(TelephonyManager telephonyManager)
		{
			var phoneNumber = telephonyManager.Line1Number.SomeNotNull();
			this.LogDebug($"CheckPhoneNumber phoneNumber={phoneNumber}");
			
			return phoneNumber
				.Map(number => EmulatorPhoneNumbers.Any(n => n == number))
				.ValueOr(false);
		}

		/// <summary>
		/// Checks the device ID for known emulator values
		/// </summary>
		private bool CheckDeviceId(TelephonyManager telephonyManager)
		{
			var deviceId = GetDeviceId(telephonyManager);
			this.LogDebug($"CheckDeviceId currentId={deviceId}");

			return deviceId
				.Map(id => EmulatorDeviceIds.Any(i => i == id))
				.ValueOr(false);
		}
		
		/// <summary>
		/// Checks the subscriber ID for known emulator values
		/// </summary>
		private bool CheckSubscriberId(TelephonyManager telephonyManager)
		{
			var subscriberId = telephonyManager.SubscriberId.SomeNotNull();
			this.LogDebug($"CheckSubscriberId subscriberId={subscriberId}");

			return subscriberId
				.Map(id => EmulatorSubscriberIds.Any(i => i == id))
				.ValueOr(false);
		}
		
		/// <summary>
		/// Checks whether the operator name equals "Android", ignoring case
		/// </summary>
		private bool CheckOperatorName(TelephonyManager telephonyManager)
		{
			var networkOperatorName = telephonyManager.NetworkOperatorName.SomeNotNull();
			this.LogDebug($"CheckOperatorName networkOperatorName={networkOperatorName}");

			return networkOperatorName
				.Map(o => EmulatorOperator.Equals(o, StringComparison.OrdinalIgnoreCase))
				.ValueOr(false);
		}
		
		private bool CheckSerial(string name)
		{
#if __ANDROID_26__
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				return Build.GetSerial().SomeNotNull().Map(serial => serial.Contains(name)).ValueOr(false);
			}
#endif

			return Build.Serial.Contains(name);
		}

		private Option<string> GetDeviceId(TelephonyManager telephonyManager)
		{
#if __ANDROID_26__
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				return telephonyManager.Imei.SomeNotNull();
			}
#endif

			return telephonyManager.DeviceId.SomeNotNull();
		}
	}
}
