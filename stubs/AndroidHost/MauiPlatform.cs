// Stand-in for the parts of MAUI that Android's platform layer gives an app (MAUI's Android
// Essentials and resources): preferences kept in a file of the app's data folder, a network that
// is connected over Wi-Fi (the host's own), a phone's device info, the app's package files (its
// assets) and folders, and the empty set of system styles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace AndroidHost
{
	public static class MauiPlatform
	{
		public static void Install(string dataFolder)
		{
			DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.ISystemResourcesProvider>(new SystemResources());
			SetCurrent(typeof(Preferences), typeof(IPreferences), new FilePreferences(Path.Combine(dataFolder, "shared_prefs", "maui-preferences.json")));
			SetCurrent(typeof(Connectivity), typeof(IConnectivity), new HostConnectivity());
			SetCurrent(typeof(DeviceInfo), typeof(IDeviceInfo), new PhoneInfo());
			SetCurrent(typeof(FileSystem), typeof(IFileSystem), new AppFiles(dataFolder));
		}

		/// <summary>MAUI keeps its platform implementations behind internal setters; the platform layer sets them.</summary>
		private static void SetCurrent(Type api, Type implementationType, object implementation) =>
			api.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				.Single(m => (m.Name == "SetCurrent" || m.Name == "SetDefault") && m.GetParameters().Single().ParameterType == implementationType)
				.Invoke(null, new[] { implementation });

		private sealed class SystemResources : Microsoft.Maui.Controls.Internals.ISystemResourcesProvider
		{
			public Microsoft.Maui.Controls.Internals.IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		private sealed class PhoneInfo : IDeviceInfo
		{
			public string Model => "Host";
			public string Manufacturer => "AndroidHost";
			public string Name => Environment.MachineName;
			public string VersionString => Version.ToString();
			public Version Version => new Version(14, 0);
			public DevicePlatform Platform => DevicePlatform.Android;
			public DeviceIdiom Idiom => DeviceIdiom.Phone;
			public DeviceType DeviceType => DeviceType.Virtual;
		}

		/// <summary>The app's package files are its assets (as MAUI's Android layer opens them through the asset manager).</summary>
		private sealed class AppFiles : IFileSystem
		{
			private readonly string _dataFolder;

			public AppFiles(string dataFolder) => _dataFolder = dataFolder;

			public string CacheDirectory => Path.Combine(_dataFolder, "cache");
			public string AppDataDirectory => Path.Combine(_dataFolder, "files");

			public Task<Stream> OpenAppPackageFileAsync(string filename)
			{
				var path = Path.Combine(Android.Content.Res.AssetManager.Folder, filename);
				return File.Exists(path)
					? Task.FromResult<Stream>(File.OpenRead(path))
					: Task.FromException<Stream>(new FileNotFoundException("No asset " + filename, filename));
			}

			public Task<bool> AppPackageFileExistsAsync(string filename) =>
				Task.FromResult(File.Exists(Path.Combine(Android.Content.Res.AssetManager.Folder, filename)));
		}

		private sealed class HostConnectivity : IConnectivity
		{
			public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
			public NetworkAccess NetworkAccess => NetworkAccess.Internet;
			public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
		}

		/// <summary>Preferences per shared name, written to one JSON file on each change.</summary>
		private sealed class FilePreferences : IPreferences
		{
			private readonly string _path;
			private readonly Dictionary<string, Dictionary<string, JsonElement>> _values;

			public FilePreferences(string path)
			{
				_path = path;
				_values = File.Exists(path)
					? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(path))
					: new Dictionary<string, Dictionary<string, JsonElement>>();
			}

			private Dictionary<string, JsonElement> Shared(string sharedName)
			{
				var name = sharedName ?? string.Empty;
				if (!_values.TryGetValue(name, out var values))
					_values[name] = values = new Dictionary<string, JsonElement>();
				return values;
			}

			public bool ContainsKey(string key, string sharedName = null)
			{
				lock (_values) return Shared(sharedName).ContainsKey(key);
			}

			public void Remove(string key, string sharedName = null)
			{
				lock (_values)
				{
					Shared(sharedName).Remove(key);
					Save();
				}
			}

			public void Clear(string sharedName = null)
			{
				lock (_values)
				{
					Shared(sharedName).Clear();
					Save();
				}
			}

			public void Set<T>(string key, T value, string sharedName = null)
			{
				lock (_values)
				{
					Shared(sharedName)[key] = JsonSerializer.SerializeToElement(value);
					Save();
				}
			}

			public T Get<T>(string key, T defaultValue, string sharedName = null)
			{
				lock (_values)
					return Shared(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
			}

			private void Save()
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_path));
				File.WriteAllText(_path, JsonSerializer.Serialize(_values));
			}
		}
	}
}
