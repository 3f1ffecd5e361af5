/*
 * Removal contract on top of IPublicationRepository: finds publications with an expired license
 * and deletes a publication, with an overload taking a canDeleteTts flag.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationRemoveRepository : IPublicationRepository
    {
        IEnumerable<IPublication> GetPublicationsWithExpiredLicense();
        void DeletePublication(IPublication publication);
        void DeletePublication(IPublication publication, bool canDeleteTts);
    }
}
