/*
 * Shared removal logic for downloaded content: the public ebook entry point checks its argument
 * and delegates to RemoveVersionInfo, which picks one of three paths from the version's flags,
 * while audiobook removal is left to subclasses. Local-only documents lose both their repository
 * record and their file. Samples are removed through their sample record. Other documents have
 * each content item deleted and its downloaded size reset, and can also be moved to trash. Each
 * run logs its start and its elapsed time under the concrete subclass's type name.
 */
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Publication;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Ralmetra.Mobile.Common.Workflow
{
    public abstract class RemoveContentWorkflow : IRemoveContentWorkflow
    {
        protected readonly IVersionInfoRepository VersionInfoRepository;
        protected readonly IDocsWrapper Docs;
        protected readonly ISampleInfoRepository SampleInfoRepository;
        protected readonly IIssueWrapper IssueWrapper;
        protected readonly ILogService LogService;
        private string Tag { get; }

        protected RemoveContentWorkflow(
            IVersionInfoRepository versionInfoRepository,
            IDocsWrapper docs,
            ISampleInfoRepository sampleInfoRepository,
            IIssueWrapper issueWrapper,
            ILogService logService)
        {
            VersionInfoRepository = versionInfoRepository;
            Docs = docs;
            SampleInfoRepository = sampleInfoRepository;
            IssueWrapper = issueWrapper;
            LogService = logService;
            // GetType() gives the runtime type, so log entries name the concrete subclass rather
            // than this base class.
            Tag = GetType().Name;
        }

        public bool RemoveEbook(IVersionInfo documentVersionInfo, bool moveToTrash, bool removeFromShelves = true)
        {
            if (documentVersionInfo == null)
                throw new ArgumentNullException(nameof(documentVersionInfo));

            return RemoveVersionInfo(documentVersionInfo, moveToTrash, removeFromShelves);
        }

        protected bool RemoveVersionInfo(IVersionInfo documentVersionInfo, bool moveToTrash, bool removeFromShelves = true)
        {
            // The finish message sits in the finally block, so the duration is logged even on an
            // early return or an exception.
            var stopwatch = Stopwatch.StartNew();
            try
            {
                LogService.Debug(Tag, $"RemoveVersionInfo started documentVersionInfo.Id={documentVersionInfo.Id} moveToTrash={moveToTrash}");

                if (documentVersionInfo == null)
                    throw new ArgumentNullException(nameof(documentVersionInfo));
                // The order of checks matters: a local-only document takes this branch even if it
                // is also flagged as a sample.
                if (documentVersionInfo.IsDocumentLocalOnly)
                {
                    VersionInfoRepository.Delete(documentVersionInfo);
                    Docs.Remove(documentVersionInfo.FileName);
                }
                else if (documentVersionInfo.IsSample)
                {
                    var sampleInfo = SampleInfoRepository.GetByVersionId(documentVersionInfo.Id);
                    // A sample with no matching sample record returns false, and nothing is
                    // deleted.
                    if (sampleInfo == null)
                    {
                        return false;
                    }

                    SampleInfoRepository.Delete(sampleInfo.FullBookId, sampleInfo.FullBookVersion, false);
                }
                else
                {
                    var docsToDelete = documentVersionInfo.GetContent();
                    foreach (var content in docsToDelete)
                    {
                        // Each item has its own try, so one failed deletion is logged as a warning
                        // and the remaining items are still processed; the method still returns
                        // true.
                        try
                        {
                            Docs.Delete(content);
                            // The size is set to zero and saved only after Delete succeeds; a
                            // failed item keeps its recorded size.
                            content.DownloadedSize = 0;
                            content.Save();
                        }
                        catch (Exception e)
                        {
                            LogService.Warning(Tag, $"failed to remove epub content of {documentVersionInfo.DocumentId}: {e}");
                        }
                    }

                    // Trashing happens only in this branch, so local-only and sample removals
                    // ignore moveToTrash and removeFromShelves.
                    if (moveToTrash)
                    {
                        IssueWrapper.MoveToTrash(documentVersionInfo, documentVersionInfo.IsPaperDocumentCategory, removeFromShelves);
                    }
                }
                return true;
            }
            finally
            {
                LogService.Debug(Tag, $"RemoveVersionInfo finished in {stopwatch.ElapsedMilliseconds} ms");
            }
        }

        public abstract Task<bool> RemoveAudiobook(IVersionInfo documentVersionInfo, bool moveToTrash, bool removeFromShelves = true);
    }
}
