/*
 * Loads one batch of catalogue items per run by calling Next on a CatalogueInfoPrefetcher, and
 * wraps it in a ListLoaderResult. The result holds the items, the reported total, an end-of-list
 * flag set when Next returns null, and the prefetcher that produced it. A static lock makes each
 * load and each prefetcher swap run one at a time, across all loader instances. Results go out
 * only while the loader is started and not reset.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Support.V4.Content;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Reader.Sync.Catalogue;

namespace Ralmetra.Fragments
{
	internal class ListLoaderResult : Java.Lang.Object
	{
		public readonly bool Succeed;
		public readonly CatalogueInfoPrefetcher Prefetcher;
		public readonly System.Collections.Generic.List<ItemDescriptionNew> Items;
		public readonly int? TotalItemCount;
		public readonly bool EndOfList;

		public ListLoaderResult(bool succeed, CatalogueInfoPrefetcher prefetcher, System.Collections.Generic.List<ItemDescriptionNew> items, int? totalItemCount, bool endOfList)
		{
			Succeed = succeed;
			Prefetcher = prefetcher;
			Items = items;
			TotalItemCount = totalItemCount;
			EndOfList = endOfList;
		}
	}

	internal class ListLoader : AsyncTaskLoader
	{
		private static readonly object _fetchLock = new object();

		/// <summary>
		/// False while a start or a background load is in progress, and true again once a result
		/// has been built.
		/// </summary>
		private bool _isReady = true;
		public bool IsReady
		{
			get { return _isReady; }
		}

		private CatalogueInfoPrefetcher _prefetcher;

		/// <summary>
		/// Prefetcher is also used as invalidator for distinguishing loader versions (marker loader version from catalog version)
		/// </summary>
		public CatalogueInfoPrefetcher Prefetcher
		{
			get { return _prefetcher; }
			set
			{
				// Taking _fetchLock means a new prefetcher cannot replace the old one while
				// LoadInBackground is calling Next on it.
				lock (_fetchLock)
				{
					_prefetcher = value;
				}
			}
		}

		public ListLoader(Context context, CatalogueInfoPrefetcher prefetcher)
			: base(context)
		{
			Prefetcher = prefetcher;
		}

		public override Java.Lang.Object LoadInBackground()
		{
			_isReady = false;

			var items = new System.Collections.Generic.List<ItemDescriptionNew>();
			var succeed = true;
			int? totalItemCount = null;
			var catalogEnd = false;

			lock (_fetchLock)
			{
				try
				{
					// A null response marks the end of the catalogue. An exception leaves items
					// empty and marks the result failed, with totalItemCount still null.
					var itemResponse = _prefetcher.Next();
					if (itemResponse != null)
					{
						lock (itemResponse)
						{
							totalItemCount = itemResponse.TotalItemCount;
							if (itemResponse.ItemCount > 0)
							{
								lock (items)
								{
									items.AddRange(itemResponse.Items.ToList());
								}
							}
						}
					}
					else
					{
						catalogEnd = true;
					}
				}
				catch (System.Exception)
				{
					succeed = false;
				}

				_isReady = true;
				// The prefetcher is read inside the lock, so the result names exactly the one that
				// Next was called on.
				return new ListLoaderResult(succeed, _prefetcher, items, totalItemCount, catalogEnd);
			}
		}

		public override void DeliverResult(Java.Lang.Object data)
		{
			if (IsReset)
			{
				// An async query came in while the ListLoader is already
				// stopped. We don't need to do anything with the result.
				return;
			}

			// A result that arrives while the loader is stopped but not reset is dropped, not kept
			// for later.
			if (IsStarted)
			{
				base.DeliverResult(data);
			}
		}

		protected override void OnStartLoading()
		{
			_isReady = false;
			// No result is cached, so every start forces a new call to Next on the prefetcher.
			ForceLoad();
		}

		protected override void OnStopLoading()
		{
			// Attempt to cancel the current load task if possible.
			CancelLoad();
		}

		protected override void OnReset()
		{
			// Ensure the loader is stopped
			OnStopLoading();
		}
	}
}
