/*
 * Declares building tile models from stored publications, singly or in bulk. The single form
 * returns an Option, so a publication can yield no model, and ignoreDownloadState defaults to
 * false.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;

namespace Ralmetra.Shelf.Publication
{
    public interface IPublicationModelFactory
    {
        IEnumerable<IPublicationModel> BuildFromPublications(IEnumerable<IPublication> publications, bool ignoreDownloadState = false);
        Option<IPublicationModel> BuildFromPublication(IPublication publication, bool ignoreDownloadState = false);
    }
}
