/*
 * Extension methods on ICatalogueConnection for audio and text-to-speech calls, each checking its
 * arguments, building a request for CatalogueConsts.CatalogueHost and sending it with SendNew.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Ionic.Zip;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Http.Catalogue;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Reader.Db.Configuration;
using Newtonsoft.Json;
using Config = Ralmetra.Reader.Db.Config;

namespace Ralmetra.Reader.Sync.Catalogue
{
	public static class CatalogueExtension
	{
		public static AvailableAudioData[] ListAvailableVoices(this ICatalogueConnection conn, long ebookId)
		{
			if (conn == null) throw new ArgumentNullException("conn");
			if (ebookId <= 0) throw new ArgumentOutOfRangeException("ebookId", ebookId, "must be positive");

			var req = new GetAvailableAudioRequest(CatalogueConsts.CatalogueHost) { EbookId = ebookId };
			// Credentials are attached only for an activated device; otherwise the request goes
			// out without them.
			if (Config.Instance.IsActivated)
			{
				req.DeviceId = Config.Instance.DeviceId;
				req.Login = Config.Instance.UserName;
				req.Password = Config.Instance.Password;
			}
			var resp = conn.SendNew<AvailableAudioResponse>(req, CatalogueConnection.UseSsl);
			return resp.Items;
		}

		public static async Task<AudioTocItem[]> GetAudioToc(this ICatalogueConnection conn, long audioId)
		{
			if (conn == null) throw new ArgumentNullException("conn");
			if (audioId <= 0) throw new ArgumentOutOfRangeException("audioId", audioId, "must be positive");
			// Unlike the other two methods, this one requires activation and always sends
			// credentials.
			if (!Config.Instance.IsActivated) throw new InvalidOperationException("need to be logged in to do this");

			var req = new GetAudioTocRequest(CatalogueConsts.CatalogueHost) { EbookId = audioId };
			req.DeviceId = Config.Instance.DeviceId;
			req.Login = Config.Instance.UserName;
			req.Password = Config.Instance.Password;

			// SendNew returns its reply directly, so this part blocks the caller's thread; only
			// the download below is awaited.
			var resp = conn.SendNew<AudioTocResponse>(req, CatalogueConnection.UseSsl);

			// The reply only describes the table of contents; the data is a zip fetched from
			// DownloadUrl into memory, with DownloadSize as initial capacity.
			using (var http = new HttpClient())
			using (var strIn = await http.GetStreamAsync(resp.DownloadUrl))
			using (var mem = new MemoryStream((int)resp.DownloadSize))
			{
				await strIn.CopyToAsync(mem);

				// CopyToAsync leaves the stream at its end; rewinding lets ZipFile.Read see the
				// archive from the start.
				mem.Position = 0;

				using (var zip = ZipFile.Read(mem))
				{
					// Single() throws unless the archive holds exactly one entry, whose UTF-8 text
					// is parsed as a JSON array of AudioTocItem.
					var content = zip.Entries.Single().ExtractUTF8String();
					return JsonConvert.DeserializeObject<AudioTocItem[]>(content);
				}
			}
		}

		/// <summary>
		/// Returns only the reported status, with credentials attached as in ListAvailableVoices.
		/// </summary>
		public static GetTtsResultStatuses GenerateTtsRequest(this ICatalogueConnection conn, long ebookId)
		{
			if (conn == null) throw new ArgumentNullException("conn");
			if (ebookId <= 0) throw new ArgumentOutOfRangeException("ebookId", ebookId, "must be positive");

			var req = new GetTtsRequest(CatalogueConsts.CatalogueHost) { EbookId = ebookId };
			if (Config.Instance.IsActivated)
			{
				req.DeviceId = Config.Instance.DeviceId;
				req.Login = Config.Instance.UserName;
				req.Password = Config.Instance.Password;
			}
			var resp = conn.SendNew<GetTtsResponse>(req, CatalogueConnection.UseSsl);
			return resp.Status;
		}
	}
}
