/*
 * Deletes a sample, returning either success or the exception raised.
 */
using System;
using System.Reactive;
using Optional;
using Ralmetra.Mobile.Db.Samples.Models;

namespace Ralmetra.Mobile.Domain.Samples
{
    public interface ISampleContentService
    {
        Option<Unit, Exception> Delete(ISample publication);
    }
}
