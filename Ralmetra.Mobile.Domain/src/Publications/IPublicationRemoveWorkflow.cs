/*
 * Removes one publication by local id and sweeps out expired publications.
 */
using System;

namespace Ralmetra.Mobile.Domain.Publications
{
    public interface IPublicationRemoveWorkflow
    {
        bool RemovePublication(Guid localId);
        void CheckAndRemoveExpiredPublications();
    }
}
