/*
 * Exposes the reader database's static SampleInfo operations behind ISampleInfoRepository, logging
 * deletes and counts, and wraps each returned record in SampleInfoWrapper. The wrapper reads and
 * writes the linked full book's id and version directly on the underlying record.
 */
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Mobile.Shared
{
	public class SampleInfoRepository : ISampleInfoRepository
	{
		private readonly ILogService _logService;

		private string Tag
		{
			// Uses the runtime type's full name, so a subclass logs under its own name.
			get { return GetType().ToString(); }
		}

		public SampleInfoRepository(ILogService logService)
		{
			_logService = logService;
		}

		public void Delete(long id, long version, bool forBook)
		{
			_logService.Debug(Tag, $"Delete id={id} version={version} forBook={forBook}");
			SampleInfo.delete(id, version, forBook);
		}

		public ISampleInfoWrapper GetByVersionId(long id)
		{
			var sampleInfo = SampleInfo.getByVersionId(id);
			// The lookup result is wrapped without a null check, so a missing record yields a
			// wrapper around null.
			return new SampleInfoWrapper(sampleInfo);
		}

		public int GetCount()
		{
			var count = SampleInfo.GetCount();
			_logService.Debug(Tag, $"GetCount count={count}");
			return SampleInfo.GetCount();
		}
	}

	public class SampleInfoWrapper : ISampleInfoWrapper
	{
		/// <summary>
		/// Set once in the constructor; property writes below go straight to this record.
		/// </summary>
		internal SampleInfo WrappedSampleInfo { get; }

		public SampleInfoWrapper(SampleInfo sampleInfo)
		{
			WrappedSampleInfo = sampleInfo;
		}

		public long FullBookId
		{
			get { return WrappedSampleInfo.FullBookId; }
			set { WrappedSampleInfo.FullBookId = value; }
		}

		public long FullBookVersion
		{
			get { return WrappedSampleInfo.FullBookVersion; }
			set { WrappedSampleInfo.FullBookVersion = value; }
		}
	}
}
