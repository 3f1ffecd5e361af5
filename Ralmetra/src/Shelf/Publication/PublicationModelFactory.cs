using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Publication;
using Optional;
using Optional.Collections;

namespace Ralmetra.Shelf.Publication
{
    /// <summary>
    /// Builds shelf rows: a synchrobook as one row for both parts (from its ebook), a TTS audiobook
    /// not at all (it stands with its ebook), any other publication as a plain row.
    /// </summary>
    public class PublicationModelFactory : IPublicationModelFactory
    {
        private readonly ICoverService _coverService;

        public PublicationModelFactory(IContainer container)
        {
            _coverService = container.Resolve<ICoverService>();
        }

        public IEnumerable<IPublicationModel> BuildFromPublications(IEnumerable<IPublication> publications, bool ignoreDownloadState = false)
        {
            return publications.Select(publication => BuildFromPublication(publication, ignoreDownloadState)).Values().ToList();
        }

        public Option<IPublicationModel> BuildFromPublication(IPublication publication, bool ignoreDownloadState = false)
        {
            if (publication.IsTts || (publication.IsSynchrobook && publication.IsAudio))
            {
                return Option.None<IPublicationModel>();
            }

            return publication.IsSynchrobook
                ? Option.Some<IPublicationModel>(new SynchrobookModel(publication, _coverService))
                : Option.Some<IPublicationModel>(new PublicationModel(publication, _coverService));
        }
    }
}
