/*
 * Fetches genre count trees from the catalogue and caches the root result plus child results keyed
 * by genre id. Results are delivered through OnGenreDataReceived or the blocking get.
 * StartFetchingData answers from the cache when phrase, category and country match the last
 * request; otherwise it downloads on a background thread. A generation counter, raised on every
 * start, lets a download write to the cache only if no newer start came in between. downloadEnded
 * with Monitor.Pulse lets get wait for the thread to end and rethrow its error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public class GenreInfoPrefetcher
	{
		string host;
		readonly object downloadLock = new object();
		GenreCountResponse root;
		internal GenreCountResponse selected;

		Dictionary<long, GenreCountResponse> buffer = new Dictionary<long, GenreCountResponse>();
		string lastPattern;
		CategoryFilter lastCategory = CategoryFilter.Both;
		string lastLanFilters;
		int generation;

		public GenreInfoPrefetcher(string host)
		{
			this.host = host;
		}

		public void Clear()
		{
			buffer.Clear();
			root = null;
		}

		public void StartFetchingData(long? top, string phrase, CategoryFilter category)
		{
			GenreCountResponse hit = null;
			lock (downloadLock)
			{
				downloadException = null;
				generation++;

				// If the phrase, category or configured country has changed, the root and all
				// child entries are dropped, because they were fetched under other filters.
				if (lastPattern != phrase || lastCategory != category || lastLanFilters != Config.Instance.Country)
				{
					root = null;
					buffer.Clear();
				}

				if (top == null)
				{
					if (root != null)
					{
						// A root hit drops the child cache. For example, after visiting genres 5
						// and 7 and then returning to the root, both child entries are gone.
						buffer.Clear();
						selected = hit = root;
					}
				}
				else
				{
					if (buffer.ContainsKey(top.Value))
					{
						selected = hit = buffer[top.Value];
					}
					else
					{
						// A miss on a child genre empties the child cache first, so only the genre
						// about to be fetched is added to it.
						buffer.Clear();
					}
				}
			}
			if (hit != null)
			{
				Notify(null, hit);
				return;
			}
			DownloadAsync(top, phrase, category);
		}

		void Notify(Exception e, GenreCountResponse data)
		{
			if(OnGenreDataReceived != null)
				OnGenreDataReceived(e, data);
		}

		public event Action<Exception, GenreCountResponse> OnGenreDataReceived;

		void DownloadAsync(long? top, string phrase, CategoryFilter filter)
		{
			var req = new GenreSearchRequest(host);
			req.Category = filter;
			lastCategory = req.Category;
			req.GenreId = top ?? 0;
			req.Pattern = phrase == "*" ? null : phrase;
			req.LanLocale = Config.Instance.LanLocale;
			req.UserName = Config.Instance.UserName;
			req.LanFilter = lastLanFilters = Config.Instance.Country;
			req.AllowHybrids = Platform.Instance.NativeLib.SupportsHybridIssues;
			req.Formats = Platform.Instance.NativeLib.SupportedFormats;
			lastPattern = phrase;
			// Lets the thread tell whether StartFetchingData was called again while it ran. A
			// stale result still reaches selected and the event, but it is not written to the
			// cache.
			var gen = generation;
			var t = new Thread(() =>
			{
				try
				{
					var conn = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);
					selected = conn.send<GenreCountResponse>(req, CatalogueConnection.UseSsl);

					lock (downloadLock)
					{
						if (gen == generation)
						{
							if (top == null)
							{
								root = selected;
							}
							else
							{
								// The cache is written on this thread, under the lock.
								buffer[top.Value] = selected;
							}
						}
					}
				}
				catch (Exception e)
				{
					downloadException = e;
					Log.Warning(this, "Exception on fetching genre info: {0}", e);
				}
				finally
				{
					lock (downloadLock)
					{
						downloadEnded = true;
						Monitor.Pulse(downloadLock);
					}

					if(OnGenreDataReceived != null)
						OnGenreDataReceived(downloadException, selected);
				}
			})
			{
				Name = "downloadAsync",
				IsBackground = true,
			};

			lock (downloadLock)
			{
				// Set inside the lock before the thread starts, so get cannot see the earlier true
				// value and return before this download ends.
				downloadEnded = false;
				t.Start();
			}
		}

		bool downloadEnded = true;
		Exception downloadException;
		
		public GenreCountResponse get()
		{
			lock (downloadLock)
			{
				while (!downloadEnded)
				{
					Monitor.Wait(downloadLock);
				}

				if (downloadException != null)
					throw downloadException;
			}

			return selected;
		}
	}
}
