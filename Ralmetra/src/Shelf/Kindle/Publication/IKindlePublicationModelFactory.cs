/*
 * Declares the mapping from stored device publications to tile models, with one sequence in and
 * one sequence out.
 */
using System.Collections.Generic;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Shelf.Kindle.Publication
{
    public interface IKindlePublicationModelFactory
    {
        IEnumerable<IKindlePublicationModel> BuildFromPublications(IEnumerable<IKindlePublication> publications);
    }
}
