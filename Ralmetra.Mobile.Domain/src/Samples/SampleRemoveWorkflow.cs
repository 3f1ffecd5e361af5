/*
 * Removes every sample in one realm scope. It enumerates all samples and deletes each one's file
 * through the sample content service, logging each step, and then clears the sample repository.
 * Files are handled before records, so each sample's data is still readable while its file is
 * deleted.
 */
using System;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain.Samples
{
    internal class SampleRemoveWorkflow : ISampleRemoveWorkflow
    {
        private readonly ISampleContentService _sampleContentService;
        private readonly IRealmFactory _realmFactory;

        public SampleRemoveWorkflow(IContainer container)
        {
            if (container is null)
                throw new ArgumentNullException(nameof(container));

            _sampleContentService = container.Resolve<ISampleContentService>();
            _realmFactory = container.Resolve<IRealmFactory>();
        }

        public void RemoveAllSamples()
        {
            this.LogDebug("RemoveAllSamples started");
            _realmFactory.WithRealm(realm =>
            {
                var sampleRepo = _realmFactory.GetRealmRepository<ISampleRepository>(realm);
                foreach (var sample in sampleRepo.GetAllSamples())
                {
                    this.LogDebug($"RemoveAllSamples removing sample content RemoteId={sample.RemoteId} Title={sample.Title} " +
                                  $"IsDownloaded={sample.IsDownloaded}");
                    // The returned Option is ignored. A failed file delete is only logged by the
                    // content service, and the loop moves on.
                    _sampleContentService.Delete(sample);
                }
                // Records are cleared even if some file deletes failed, so those files are no
                // longer listed by this repository.
                sampleRepo.Clear();
            });
            this.LogDebug("RemoveAllSamples finished");
        }
    }
}
