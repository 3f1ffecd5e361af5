/*
 * Fetches detailed catalogue item records and linked-item lists over one catalogue connection, and
 * keeps each in a cache capped at BufferSize. GetDetails returns a cached record when no version
 * is asked for or the versions match. Otherwise it requests the item from the server and stores
 * it, evicting the oldest insertion tracked in orderQueue. GetLinkedItems caches responses per
 * item id. Each cache has its own lock, and GetDetails holds its lock across the server call, so
 * concurrent callers wait for each other.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Db;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public class ItemDetailsRetriever
	{
		internal long? LastItemId { get; private set; }
		Dictionary<long, DetailedItemNewResponse> buffer = new Dictionary<long, DetailedItemNewResponse>();
		Queue<long> orderQueue = new Queue<long>();
		ICatalogueConnection conn;
		Dictionary<long, ItemResponseNew> linkedItemsBuffer = new Dictionary<long, ItemResponseNew>();
		const int LINKED_COUNT = 3;

		internal int BufferSize { get; private set; }
		internal string Host { get; private set; }

		public ItemDetailsRetriever(int bufferSize, string host)
		{
			BufferSize = bufferSize;
			Host = host;
			conn = CatalogueConnectionFactory.Create(host, CatalogueConsts.CataloguePort);
		}

		public void RemoveFromBuffer(long itemId)
		{
			lock (buffer)
			{
				buffer.Remove(itemId);
			}
		}

		internal void ClearBuffer()
		{
			lock (buffer)
			{
				buffer.Clear();
			}

			lock (linkedItemsBuffer)
			{
				linkedItemsBuffer.Clear();
			}
		}

		internal DetailedItemNewResponse GetDetails(long itemId, long? version, bool getSampleData)
		{
			return GetDetails(itemId, version, getSampleData, false, 0);
		}

		public DetailedItemNewResponse GetDetails(long itemId, long? version, bool getSampleData, bool isSample, int minCoverWidth = 0)
		{
			lock (buffer)
			{
				if (buffer.ContainsKey(itemId))
				{
					var buf = buffer[itemId];
					
					if (version == null)
					{
						return buf;
					}
					else if (version.Value != buf.BookVersion)
					{
						buffer.Remove(itemId);
					}
					else
					{
						return buf;
					}
				}

				var next = GetFromServer(itemId, version, isSample, minCoverWidth);

				// A full cache evicts the earliest inserted id. With BufferSize 2, fetching items
				// 1, 2 and 3 leaves 2 and 3. The Count > 0 check stops a zero-sized cache from
				// dequeuing an empty queue.
				if (buffer.Count == BufferSize && buffer.Count > 0)
				{
					var kk = orderQueue.Dequeue();
					buffer.Remove(kk);
				}

				// With BufferSize 0 nothing is ever stored, so every call goes to the server.
				if (buffer.Count < BufferSize)
				{
					buffer[itemId] = next;
					orderQueue.Enqueue(itemId);
				}

				return next;
			}
		}

		public DetailedItemNewResponse GetDetails(long itemId, long? version = null, int minCoverWidth = 0)
		{
			return GetDetails(itemId, version, true, false, minCoverWidth);
		}

		int _coverWidth;

		DetailedItemNewResponse GetFromServer(long itemId, long? version, bool isSample, int minCoverWidth)
		{
			var details = new DetailsRequest(Host);
			details.ItemId = itemId;
			details.UserName = Config.Instance.UserName;
			details.LanLocale = Config.Instance.LanLocale;
			details.IsColor = Platform.Instance.ScreenProxy.IsColor;
			details.MinCoverWidth = _coverWidth;
			details.IsSample = isSample;
			details.MinCoverWidth = minCoverWidth;
			if (version != null)
			{
				details.Version = version.Value;
			}
			return conn.SendNew<DetailedItemNewResponse>(details, CatalogueConnection.UseSsl);
		}

		public void SetCoverWidth(int coverWidth)
		{
			_coverWidth = coverWidth;
		}

		public ItemResponseNew GetLinkedItems(DetailedItemNewResponse item)
		{
			if (item == null)
			{
				return null;
			}
			lock (linkedItemsBuffer)
			{
				if (linkedItemsBuffer.ContainsKey(item.Id))
				{
					return linkedItemsBuffer[item.Id];
				}

				var linkedRequest = new LinkedItemsRequest(CatalogueConsts.CatalogueHost);
				linkedRequest.ItemId = item.Id;
				linkedRequest.Version = item.BookVersion;
				linkedRequest.Limit = LINKED_COUNT;
				linkedRequest.UserName = Config.Instance.UserName;
				linkedRequest.IsColor = Platform.Instance.ScreenProxy.IsColor;
				linkedRequest.LanFilter = Config.Instance.Country;
				 

				ItemResponseNew response = null;

				// Any failure of the request is swallowed, so the method returns null and nothing
				// is cached.
				try
				{
					response = conn.SendNew<ItemResponseNew>(linkedRequest, CatalogueConnection.UseSsl);

				} catch {
				}

				if (response != null)
				{
					// The array is sized to BufferSize, which equals Count here, so CopyTo fits.
					// The key removed is whichever one the dictionary enumerates first, not a
					// tracked oldest entry.
					if (BufferSize == linkedItemsBuffer.Count && linkedItemsBuffer.Count > 0)
					{
						var list = new long[BufferSize];
						linkedItemsBuffer.Keys.CopyTo(list, 0);
						linkedItemsBuffer.Remove(list[0]);
					}
				
					if (linkedItemsBuffer.Count < BufferSize)
					{
						linkedItemsBuffer[item.Id] = response;
					}
				}
				
				return response;
			}
		}
	}
}
