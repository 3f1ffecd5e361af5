/*
 * Deletes a sample's file and turns the outcome into an Option instead of letting the exception
 * escape. Success gives Some(Unit). Failure logs a warning and gives None carrying the caught
 * exception.
 */
using System;
using System.Reactive;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Samples;
using Ralmetra.Mobile.Db.Samples.Models;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Mobile.Domain.Samples
{
    public class SampleContentService : ISampleContentService
    {
        private readonly ISampleFileService _sampleFileService;
        public SampleContentService(IContainer container)
        {
            if (container is null)
                throw new ArgumentNullException(nameof(container));

            _sampleFileService = container.Resolve<ISampleFileService>();
        }

        /// <summary>
        /// Never throws for a failing file delete, so a caller that loops over samples keeps going
        /// when one file cannot be removed. Callers must inspect the Option to learn about the
        /// failure.
        /// </summary>
        public Option<Unit, Exception> Delete(ISample sample)
        {
            try
            {
                _sampleFileService.DeleteSampleFile(sample);
                return Unit.Default.Some<Unit, Exception>();
            }
            catch (Exception e)
            {
                // The warning includes the remote ID and file name so the failing sample can be
                // identified in the logs.
                this.LogWarning($"Error while removing sample RemoteId={sample.RemoteId} FileName={sample.FileName}", e);
                return Option.None<Unit, Exception>(e);
            }
        }
    }
}
