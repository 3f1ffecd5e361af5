/*
 * Finds, filters and deletes reader database version records, handing them out as
 * VersionInfoWrapper instances. Most queries go through ItemSearch with a SearchArgument built per
 * call; single lookups use VersionInfo's static getters. Audiobooks are tied to ebooks either by
 * the ebook's LinkedAudiobookVersionId or by the audiobook's LinkedEbookVersionId pointing at the
 * ebook's version Id. Collection results are logged with id, document id and name.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using Include = Ralmetra.Reader.Native.Platforms.Monodroid;

namespace Ralmetra.Mobile.Shared
{
	public class VersionInfoRepository : IVersionInfoRepository
	{
		private readonly ILogService _logService;

		private string Tag
		{
			get { return GetType().ToString(); }
		}

		public VersionInfoRepository(ILogService logService)
		{
			_logService = logService;
		}

		public IVersionInfo GetById(long id)
		{
			var vi = VersionInfo.getById(id);
			// A missing record yields null rather than an empty wrapper.
			return vi == null ? null : new VersionInfoWrapper(vi);
		}

		public IVersionInfo GetByDocumentId(long docId)
		{
			// Resolves a document id to its latest version only.
			var vi = VersionInfo.getLatestVersion(docId);
			return vi == null ? null : new VersionInfoWrapper(vi);
		}

		public IVersionInfo GetVersionInfo(long docId, long version)
		{
			var vi = VersionInfo.getVersionInfo(docId, version);
			return vi == null ? null : new VersionInfoWrapper(vi);
		}

		public IVersionInfo GetAudioVersionInfoForEbook(IVersionInfo epub)
		{
			if(epub == null) return null;

			// An explicit link on the ebook wins; otherwise every audiobook, trashed ones
			// included, is scanned for one pointing back at this ebook, and the first match is
			// taken.
			if(epub.LinkedAudiobookVersionId != null) return GetById((long) epub.LinkedAudiobookVersionId);

			var audioBook = ItemSearch.FindAll(new SearchArgument
				{
					OmitManuals = true,
					OmitPlatformExtension = true,
					OnlyWithAudioSynchronized = false,
					AllowedContent = ContentType.Audiobook,
					IncludeTrashedItems = true
				})
				.FirstOrDefault(x => x.LinkedEbookVersionId == epub.Id);

			if(audioBook == null) return null;

			return new VersionInfoWrapper(audioBook);
		}

		public IVersionInfo GetAudioVersionInfoForEbook(long epubVersionId)
		{
			var epub = GetById(epubVersionId);
			return GetAudioVersionInfoForEbook(epub);
		}

		/// <summary>
		/// Takes the first linked audiobook whose IsArtificialVoice is false; the ebook's own
		/// LinkedAudiobookVersionId is not consulted, and the search does not request trashed
		/// items.
		/// </summary>
		public IVersionInfo GetLectorVersionInfoForEbook(IVersionInfo epub)
		{
			var audioBook = ItemSearch.FindAll(new SearchArgument
				{
					OmitManuals = true,
					OmitPlatformExtension = true,
					OnlyWithAudioSynchronized = false,
					AllowedContent = ContentType.Audiobook
				})
				.FirstOrDefault(x => x.LinkedEbookVersionId == epub.Id && !x.IsArtificialVoice);

			if(audioBook == null) return null;

			return new VersionInfoWrapper(audioBook);
		}

		public IEnumerable<IVersionInfo> GetAllAudioDocuments()
		{
			var audioBooks = ItemSearch.FindAll(new SearchArgument
				{
					OmitManuals = true,
					OmitPlatformExtension = true,
					OnlyWithAudioSynchronized = false,
					AllowedContent = ContentType.Audiobook
				});
			_logService.Debug(Tag, "GetAllAudioDocuments audioBooks=[" + string.Join(", ", audioBooks.Select(ab => $"{ab.Id} ({ab.DocumentId} - {ab.DocumentName})")) + "]");

			// Select is lazy, so wrappers are created each time the result is enumerated.
			return audioBooks == null
				? Enumerable.Empty<IVersionInfo>()
				: audioBooks.Select(x => new VersionInfoWrapper(x));
		}

		public IEnumerable<IVersionInfo> GetAllTrashedBookItems()
		{
			var versionInfos = ItemSearch.FindBooks(new SearchArgument {OnlyTrashedItems = true});
			_logService.Debug(Tag, "GetAllTrashedBookItems versionInfos=[" + string.Join(", ", versionInfos.Select(vi => $"{vi.Id} ({vi.DocumentId} - {vi.DocumentName})")) + "]");
			return versionInfos.Select(vi => new VersionInfoWrapper(vi));
		}

		public IEnumerable<IVersionInfo> GetAllBookItems()
		{
			// Every ebook, including samples and trashed items, with no limit and ordered by last
			// use; manuals are only returned by the search on InkBook devices.
			var searchArgument = new SearchArgument()
				{
					Limit = -1,
					Order = Reader.Db.ItemSortOrder.LastUse,
					AllowEbooks = true,
					AllowPapers = false,
					IncludeSamples = true,
					OmitManuals = !DeviceHardwareUtils.IsInkBook,
					OmitPlatformExtension = true,
					AllowedContent = ContentType.Epub,
					IncludeTrashedItems = true
				};
			var versionInfos = ItemSearch.FindBooks(searchArgument);
			// Manuals are dropped from the list, except that for a Polish country with Polish UI
			// the one with FileName "manual-pl" is spared. Example: manuals "manual-pl" and
			// "manual-en" in that setting leave "manual-pl" in the result and remove only
			// "manual-en".
			var manuals = versionInfos.Where(vi => vi.IsManual).ToList();
			var localize = IoCContainer.Instance.Resolve<ILocalize>();
			if(CountryConvert.FromISOCode(Config.Instance.Country) == Country.Poland && localize.IsPolishLanguage())
				manuals = manuals.Where(vi => vi.FileName != @"manual-pl").ToList();
			manuals.ForEach(vi => versionInfos.Remove(vi));
			_logService.Debug(Tag, "GetAllBookItems versionInfos=[" + string.Join(", ", versionInfos.Select(vi => $"{vi.Id} ({vi.DocumentId} - {vi.DocumentName})")) + "]");
			return versionInfos.Select(vi => new VersionInfoWrapper(vi));
		}

		public bool Delete(IVersionInfo versionInfo)
		{
			var wrapper = versionInfo as VersionInfoWrapper;
			// Returns false without deleting anything when the wrapper does not hold a database
			// record.
			if(wrapper == null) return false;
			VersionInfo.delete(wrapper.WrappedVersioninfo);
			return true;
		}

		/// <summary>
		/// Persists only when the exposed VersionInfo is a database VersionInfo; otherwise nothing
		/// is saved.
		/// </summary>
		public void Save(IVersionInfo versionInfo)
		{
			(versionInfo.VersionInfo as VersionInfo)?.save();
		}

		public IEnumerable<IVersionInfo> GetAllTrashedAudiobooks()
		{
			var searchArgument = new SearchArgument
				{
					OmitManuals = true,
					OmitPlatformExtension = true,
					OnlyWithAudioSynchronized = false,
					AllowedContent = ContentType.Epub,
					IncludeTrashedItems = true,
				};

			// Trashed ebooks are keyed by version Id, which is what audiobooks store in
			// LinkedEbookVersionId.
			var epubInTrashIds = ItemSearch.FindAll(searchArgument).Where(x => x.IsTrashed).ToDictionary(x => x.Id, x => x);
			// With no trashed ebooks no audiobook can match, so the second search is skipped.
			if(!epubInTrashIds.Any()) return Enumerable.Empty<IVersionInfo>();

			// The same argument is reused with only content type and trash flag changed, so the
			// result holds untrashed audiobooks whose linked ebook is in the trash.
			searchArgument.AllowedContent = ContentType.Audiobook;
			searchArgument.IncludeTrashedItems = false;
			var audioBooks = ItemSearch.FindAll(searchArgument);

			var result = new List<IVersionInfo>();
			foreach(var vi in audioBooks.Where(x => x.LinkedEbookVersionId != null))
				if(epubInTrashIds.ContainsKey((long) vi.LinkedEbookVersionId))
					result.Add(new VersionInfoWrapper(vi));

			_logService.Debug(Tag, "GetAllTrashedAudiobooks trashed=[" + string.Join(", ", result.Select(vi => $"{vi.Id} ({vi.DocumentId} - {vi.DocumentName})")) + "]");

			return result;
		}

		public IEnumerable<IVersionInfo> GetAllFragments()
		{
			var searchArgument = new SearchArgument()
			{
				AllowEbooks = true,
				IncludeSamples = true,
				AllowedContent = ContentType.Epub
			};

			var versionInfos = ItemSearch.FindBooks(searchArgument);
			// The sample filter is evaluated once here, before wrapping, so later enumeration does
			// not rerun it.
			return versionInfos.Where(vi => vi.IsSample).ToList().Select(x => new VersionInfoWrapper(x));
		}

		public IEnumerable<IVersionInfo> GetByIds(List<long> ids)
		{
			var searchArgument = new SearchArgument
			{
				Limit = -1,
				Order = Reader.Db.ItemSortOrder.LastUse,
				AllowEbooks = true,
				AllowPapers = false,
				IncludeSamples = true,
				OmitManuals = !DeviceHardwareUtils.IsInkBook,
				OmitPlatformExtension = true,
				AllowedContent = ContentType.Epub,
				IncludeTrashedItems = true
			};
			var versionInfos = ItemSearch.FindAll(searchArgument);
			// Keyed by DocumentId, so the ids passed in are document ids, not version ids; each
			// document must appear only once in the search, since ToDictionary throws on a
			// repeated key.
			var versionInfosDictionary = versionInfos.ToDictionary(x => x.DocumentId, x => x);
			IList<IVersionInfo> result = new List<IVersionInfo>();
			// Output follows the order of ids: unknown ids are skipped and a repeated id yields a
			// repeated entry.
			foreach (var id in ids)
			{
				if (versionInfosDictionary.ContainsKey(id))
				{
					var vi = versionInfosDictionary[id];
					result.Add(new VersionInfoWrapper(vi));
				}
			}

			return result;
		}
	}
}
