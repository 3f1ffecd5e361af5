/*
 * Checks a JSON endpoint for a newer release and downloads its installer into a per-user local
 * folder, reporting progress and honouring cancellation. TryDownloadUpdate fetches the update info
 * and compares its version with the running one. If the release is newer, it removes any old
 * installer and streams the package through DownloadFileFromHttpResponseMessage and
 * ProcessContentStream, which raise ProgressChanged via TriggerProgressChanged. The shared
 * cancelTokenSource is created only just before the download starts, so CancelUpdate has no effect
 * before then. Subclasses supply IsMac, the check link, the package name and StartUpdate.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Newtonsoft.Json;

namespace Ralmetra.Kindle.Update
{
    public abstract class UpdateChecker
    {
        private CancellationTokenSource cancelTokenSource;

        /// <summary>
        /// Parsed when the instance is constructed; Version.Parse throws on a malformed string, so
        /// construction fails in that case.
        /// </summary>
        private readonly Version CurrentVersion = Version.Parse(AppResources.Version);

        /// <summary>
        /// The arguments are bytes read so far, the total size (0 when the server sent no length)
        /// and the percentage rounded to two places (null when the size is unknown).
        /// </summary>
        public event Action<long?, long, double?> ProgressChanged;

        protected abstract bool IsMac { get; }

        /// <summary>
        /// Returns an empty result when IsMac is true or no update is found. If the installer file
        /// exists after the download, LoadedVersion is set; if it is missing, IsCancelled is set
        /// instead. Any exception yields null.
        /// </summary>
        public async Task<UpdateResult> TryDownloadUpdate()
        {
            if (IsMac)
            {
                return new UpdateResult();
            }
            try
            {
                using (var client = new HttpClient())
                {
                    var result = new UpdateResult();

                    this.LogTrace("Checking for updates.");
                    this.LogDebug(string.Format("Update info location: {0}, Current version: {1}", UpdateCheckLink, CurrentVersion));

                    string responseBody = null;
                    using (var response = await client.GetAsync(UpdateCheckLink))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            this.LogTrace(string.Format("Server response status code is {0}", response.StatusCode));
                            // A failed status code gives the same empty result as having no
                            // update.
                            return result;
                        }
                        responseBody = await response.Content.ReadAsStringAsync();
                    }

                    if (responseBody == null)
                    {
                        this.LogTrace("No updates");
                        return result;
                    }
                    var version = JsonConvert.DeserializeObject<UpdateInfo>(responseBody);

                    // Only a strictly newer version triggers a download; for example, 2.1.0
                    // offered while 2.1.0 is running counts as no update.
                    if (version != null && version.version > CurrentVersion)
                    {
                        this.LogTrace(string.Format("Newer version is {0}", version.version));

                        // The old file is deleted first, so the existence check after the download
                        // reflects only this attempt.
                        if (File.Exists(InstallerPath))
                        {
                            File.Delete(InstallerPath);
                        }
                        // create folder if it's not exists
                        if (!Directory.Exists(UpdateFolder))
                        {
                            Directory.CreateDirectory(UpdateFolder);
                        }
                        this.LogTrace("Downloading update pkg");
                        this.LogDebug("Update pkg path is " + version.url);
                        // Because the token source is created here, a CancelUpdate call made
                        // before this point does not affect this download.
                        this.cancelTokenSource = new CancellationTokenSource();

                        // ResponseHeadersRead returns once the headers arrive, so the body is
                        // streamed rather than buffered and progress can be reported during the
                        // read.
                        using (var response = await client.GetAsync(version.url, HttpCompletionOption.ResponseHeadersRead, cancelTokenSource.Token))
                        {
                            await this.DownloadFileFromHttpResponseMessage(response);
                        }
                        // ProcessContentStream deletes the file when cancelled, so a missing file
                        // here is treated as a cancellation.
                        if (File.Exists(InstallerPath))
                        {
                            this.LogTrace("Update loaded");
                            result.LoadedVersion = version.version;
                            return result;
                        }

                        result.IsCancelled = true;
                        return result;
                    }
                    else
                    {
                        this.LogTrace("No updates");
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Callers receive null here, which is distinct from the empty result returned when
                // there is no update.
                this.LogWarning("Error while checking for updates: " + ex.Message, ex);
                return null;
            }
        }

        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            // Throws for a non-success status; the exception is caught in TryDownloadUpdate, which
            // then returns null.
            response.EnsureSuccessStatusCode();

            // This value is null when the server omits Content-Length, which later leaves the
            // percentage null.
            var totalBytes = response.Content.Headers.ContentLength;
            this.LogDebug(string.Format("msi size is {0}", totalBytes));

            using (var contentStream = await response.Content.ReadAsStreamAsync())
            {
                await this.ProcessContentStream(totalBytes, contentStream);
            }
        }

        private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            var totalBytesRead = 0L;
            var readCount = 0L;
            var buffer = new byte[8192];
            var isMoreToRead = true;

            // FileMode.Create truncates any existing file, and the final true requests
            // asynchronous I/O.
            using (var fileStream = new FileStream(InstallerPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
            {
                do
                {
                    // Cancellation is checked once per chunk, before each read, because the reads
                    // themselves get no token. The stream is disposed before the delete because
                    // FileShare.None keeps the file locked.
                    if (cancelTokenSource.IsCancellationRequested)
                    {
                        try
                        {
                            fileStream.Dispose();
                            File.Delete(InstallerPath);
                        }
                        catch (Exception ex)
                        {
                            this.LogReport(ex, "ProcessContentStream exception");
                        }
                        return;
                    }

                    var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                    // A zero-byte read marks the end of the stream. A final progress event reports
                    // the full count, and the loop condition then ends the loop.
                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead);

                    totalBytesRead += bytesRead;
                    readCount += 1;

                    // Progress is raised every 100 chunks, which is at most 819,200 bytes (100 ×
                    // 8192) between events.
                    if (readCount % 100 == 0)
                        TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
                while (isMoreToRead);
            }
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            this.LogDebug(string.Format("downloaded {0} of {1}, {2}%", totalBytesRead, totalDownloadSize, progressPercentage));
            ProgressChanged?.Invoke(totalBytesRead, totalDownloadSize.HasValue ? totalDownloadSize.Value : 0, progressPercentage);
        }

        public void CancelUpdate()
        {
            // Before any download starts there is no token source, so the call is ignored.
            cancelTokenSource?.Cancel();
        }

        protected virtual string UpdateCheckLink { get; }

        protected string UpdateFolder
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RalmetraUpdate");
            }
        }

        protected virtual string InstallerPackName { get; }

        protected string InstallerPath
        {
            get
            {
                // InstallerPackName is null unless a subclass overrides it, and Path.Combine
                // throws on null.
                return Path.Combine(UpdateFolder, InstallerPackName);
            }
        }

        public abstract void StartUpdate();
    }
}
