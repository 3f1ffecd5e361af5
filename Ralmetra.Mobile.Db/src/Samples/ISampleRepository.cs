using System;
using System.Collections.Generic;
using Optional;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Samples.Models;

namespace Ralmetra.Mobile.Db.Samples
{
    public interface ISampleRepository : IRealmRepository
    {
        IEnumerable<ISample> GetAllSamples();

        Option<ISample> GetSampleByLocalId(Guid localId);

        /// <summary>
        /// Removes every sample record; their files are deleted by the caller first.
        /// </summary>
        void Clear();
    }
}
