using System;
using System.Reactive;
using Optional;
using Ralmetra.Mobile.Db.Samples.Models;

namespace Ralmetra.Mobile.Db.Samples
{
    public interface ISampleFileService
    {
        /// <summary>
        /// None when the sample has no file name yet.
        /// </summary>
        Option<string, Exception> GetSampleAbsolutePath(ISample sample);

        Option<Unit, Exception> CheckSampleIsAccessible(ISample sample);

        void DeleteSampleFile(ISample sample);
    }
}
