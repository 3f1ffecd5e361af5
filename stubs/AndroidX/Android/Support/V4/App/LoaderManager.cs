// Stand-in for the Support Library's Android.Support.V4.App.LoaderManager: an activity's (or fragment's) loaders
// by id. InitLoader keeps a loader across calls (making it through the callbacks only the first time, and handing
// back data it already has), RestartLoader makes a new one, and each result goes to the callbacks' OnLoadFinished.
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.Content;

namespace Android.Support.V4.App
{
	public class LoaderManager : Java.Lang.Object
	{
		readonly Dictionary<int, Entry> _loaders = new Dictionary<int, Entry>();

		class Entry
		{
			public Loader Loader;
			public ILoaderCallbacks Callbacks;
			public bool HasData;
			public Java.Lang.Object Data;
		}

		public interface ILoaderCallbacks
		{
			Loader OnCreateLoader(int id, Bundle args);

			void OnLoadFinished(Loader loader, Java.Lang.Object data);

			void OnLoaderReset(Loader loader);
		}

		public Loader GetLoader(int id) => _loaders.TryGetValue(id, out var entry) ? entry.Loader : null;

		public Loader InitLoader(int id, Bundle args, ILoaderCallbacks callback)
		{
			if (_loaders.TryGetValue(id, out var entry))
			{
				entry.Callbacks = callback;
				if (entry.HasData)
					callback.OnLoadFinished(entry.Loader, entry.Data);
				return entry.Loader;
			}
			return Create(id, args, callback);
		}

		public Loader RestartLoader(int id, Bundle args, ILoaderCallbacks callback)
		{
			DestroyLoader(id);
			return Create(id, args, callback);
		}

		public void DestroyLoader(int id)
		{
			if (!_loaders.TryGetValue(id, out var entry))
				return;
			_loaders.Remove(id);
			if (entry.HasData)
				entry.Callbacks.OnLoaderReset(entry.Loader);
			entry.Loader.Listener = null;
			entry.Loader.Reset();
		}

		Loader Create(int id, Bundle args, ILoaderCallbacks callback)
		{
			var loader = callback.OnCreateLoader(id, args);
			if (loader == null)
				return null;
			var entry = new Entry { Loader = loader, Callbacks = callback };
			loader.Id = id;
			loader.Listener = (source, data) =>
			{
				entry.HasData = true;
				entry.Data = data;
				entry.Callbacks.OnLoadFinished(source, data);
			};
			_loaders[id] = entry;
			loader.StartLoading();
			return loader;
		}
	}
}
