using System;
using System.Collections.Generic;
using Optional;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Samples.Models;
using Realms;

namespace Ralmetra.Mobile.Db.Samples
{
    internal class SampleRepository : WriteRepository<ISample, Sample>, ISampleRepository
    {
        public SampleRepository(Realm realm) : base(realm)
        {
        }

        public IEnumerable<ISample> GetAllSamples() => GetAll();

        public Option<ISample> GetSampleByLocalId(Guid localId) => GetById(localId);

        public void Clear() => Clear<Sample>();
    }
}
