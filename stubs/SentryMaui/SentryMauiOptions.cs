// Stand-in for Sentry.Maui's SentryMauiOptions (the MAUI integration's options, over the served Sentry package's
// SentryOptions): the app configures it and hands it to SentrySdk.Init. The MAUI integration would take the DSN from
// the app's configuration; here none is configured, so it starts empty (Sentry's "disabled" value). Whatever DSN it is
// later given, events never leave this machine: the transport writes each envelope into a local folder.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Sentry.Extensibility;
using Sentry.Protocol.Envelopes;

namespace Sentry.Maui
{
    public class SentryMauiOptions : SentryOptions
    {
        public SentryMauiOptions()
        {
            Dsn = string.Empty;
            Transport = new LocalEnvelopeStore(this);
        }

        /// <summary>
        /// Keeps envelopes as files under the cache directory (or the temp folder), one file per envelope.
        /// </summary>
        private sealed class LocalEnvelopeStore : ITransport
        {
            private readonly SentryOptions _options;

            public LocalEnvelopeStore(SentryOptions options)
            {
                _options = options;
            }

            public async Task SendEnvelopeAsync(Envelope envelope, CancellationToken cancellationToken = default)
            {
                var folder = Path.Combine(_options.CacheDirectoryPath ?? Path.GetTempPath(), "sentry-envelopes");
                Directory.CreateDirectory(folder);
                var name = (envelope.TryGetEventId() ?? SentryId.Create()) + ".envelope";
                using (var file = File.Create(Path.Combine(folder, name)))
                {
                    await envelope.SerializeAsync(file, _options.DiagnosticLogger, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
