/*
 * Loads the genre list in a background task and hands it to the listener as a
 * CategoryListAsyncTaskResult. The fetched genres are copied, and one fixed extra entry is put at
 * position 0. A copy of that list is kept in a static field, which RecentList exposes to other
 * code. Any exception gives a failed result with null Items, and RecentList keeps its previous
 * contents.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Reader.Sync.Catalogue;

namespace Ralmetra.Fragments
{
	public class CategoryListAsyncTaskResult : Java.Lang.Object
	{
		public readonly bool Succeed;
		public readonly List<GenreCountData> Items;

		public CategoryListAsyncTaskResult(bool succeed, List<GenreCountData> items)
		{
			Succeed = succeed;
			Items = items;
		}
	}

	public class CategoryListAsyncTask : AsyncTaskFragment<
		Java.Lang.Void,
		Java.Lang.Void,
		CategoryListAsyncTaskResult,
		CategoryListAsyncTask>.BaseAsyncTask<
		Java.Lang.Void,
		Java.Lang.Void,
		CategoryListAsyncTaskResult>
	{
		/// <summary>
		/// Starts empty, so RecentList returns an empty list until a load succeeds.
		/// </summary>
		private static List<GenreCountData> recentList = new List<GenreCountData>();
		private static object recentListLock = new object();
		public static List<GenreCountData> RecentList
		{
			get
			{
				lock (recentListLock)
				{
					return recentList;
				}
			}
		}

		private GenreInfoPrefetcher prefetcher;

		public CategoryListAsyncTask(AsyncTaskFragment<
			Java.Lang.Void,
			Java.Lang.Void,
			CategoryListAsyncTaskResult,
			CategoryListAsyncTask>.Listener<Java.Lang.Void, Java.Lang.Void, CategoryListAsyncTaskResult> listener)
			: base(listener)
		{
			prefetcher = new GenreInfoPrefetcher(CatalogueConsts.CatalogueHost);
		}

		protected override CategoryListAsyncTaskResult RunInBackground(params Java.Lang.Void[] @params)
		{
			try
			{
				prefetcher.StartFetchingData(null, string.Empty, Ralmetra.Core.Comm.Http.Catalogue.CategoryFilter.Both);
				var genres = new List<GenreCountData>(prefetcher.@get().Genres);
				genres.Insert(0, new GenreCountData { GenreName = "Darmowe", GenreId = -10 });
				lock (recentListLock)
				{
					// A separate copy is stored, so changes the listener makes to the returned
					// list do not reach RecentList.
					recentList = new List<GenreCountData>(genres);
				}
				return new CategoryListAsyncTaskResult(true, genres);
			}
			catch (System.Exception)
			{
				return new CategoryListAsyncTaskResult(false, null);
			}
		}
	}
}
