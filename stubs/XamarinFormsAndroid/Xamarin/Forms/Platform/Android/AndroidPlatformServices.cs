// Stand-in for Xamarin.Forms.Platform.Android's platform services: what the Forms core asks of the
// platform (main thread, timers, named sizes, hashes, app storage), done in plain .NET.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	internal class AndroidPlatformServices : IPlatformServices
	{
		static readonly HttpClient HttpClient = new HttpClient();
		readonly Context _context;
		readonly SynchronizationContext _mainThread;

		public AndroidPlatformServices(Context context)
		{
			_context = context;
			_mainThread = SynchronizationContext.Current;
		}

		// The last address handed to Device.OpenUri; the host shows it (nothing is opened here).
		public static Uri LastOpenedUri { get; private set; }

		// Set when the app asks to quit; the host ends the run.
		public static bool QuitRequested { get; private set; }

		public bool IsInvokeRequired => _mainThread != null && SynchronizationContext.Current != _mainThread;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action)
		{
			if (_mainThread == null || SynchronizationContext.Current == _mainThread)
				action();
			else
				_mainThread.Post(_ => action(), null);
		}

		public Ticker CreateTicker() => new TimerTicker();

		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

		public string GetHash(string input) => GetMD5Hash(input);

		public string GetMD5Hash(string input)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
				var builder = new StringBuilder(hash.Length * 2);
				foreach (var b in hash)
					builder.Append(b.ToString("x2"));
				return builder.ToString();
			}
		}

		// Android's text sizes (sp) for the named sizes.
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 14;
				case NamedSize.Subtitle: return 16;
				case NamedSize.Title: return 24;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => HttpClient.GetStreamAsync(uri, cancellationToken);

		public IIsolatedStorageFile GetUserStoreForApplication() =>
			new FolderStorage(_context?.FilesDir?.AbsolutePath ?? Path.Combine(Path.GetTempPath(), "forms-store"));

		public void OpenUriAction(Uri uri) => LastOpenedUri = uri;

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => BeginInvokeOnMainThread(() =>
			{
				if (!callback())
					timer.Dispose();
			}), null, interval, interval);
		}

		public void QuitApplication() => QuitRequested = true;

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			var renderer = Platform.GetRenderer(view);
			if (renderer?.View == null)
				return new SizeRequest(Size.Zero);

			var context = renderer.View.Context;
			var width = double.IsPositiveInfinity(widthConstraint) ? 0 : (int)context.ToPixels(widthConstraint);
			var height = double.IsPositiveInfinity(heightConstraint) ? 0 : (int)context.ToPixels(heightConstraint);
			var request = renderer.GetDesiredSize(width, height);
			return new SizeRequest(
				new Size(context.FromPixels(request.Request.Width), context.FromPixels(request.Request.Height)),
				new Size(context.FromPixels(request.Minimum.Width), context.FromPixels(request.Minimum.Height)));
		}

		// Drives Forms animations from a timer at about 60 frames a second.
		class TimerTicker : Ticker
		{
			Timer _timer;

			protected override void EnableTimer() =>
				_timer = new Timer(_ => SendSignals(), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

			protected override void DisableTimer()
			{
				_timer?.Dispose();
				_timer = null;
			}
		}

		// The app's own storage: a folder under its files folder.
		class FolderStorage : IIsolatedStorageFile
		{
			readonly string _root;

			public FolderStorage(string root)
			{
				_root = root;
				Directory.CreateDirectory(root);
			}

			string Full(string path) => Path.Combine(_root, path);

			public Task CreateDirectoryAsync(string path)
			{
				Directory.CreateDirectory(Full(path));
				return Task.CompletedTask;
			}

			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
				Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
				Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}
	}
}
