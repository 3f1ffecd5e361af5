/*
 * Builds a fixed snapshot of one publication by copying its fields and its parent list's title in
 * the constructor. Each property is get-only, so the values stay as they were at construction and
 * do not follow later changes to the source object.
 */
using System;

namespace Ralmetra.Mobile.Db.PersonalizedLists.Models
{
    public class PersonalizedPublicationDto
    {
        public PersonalizedPublicationDto(IPersonalizedPublication personalizedPublication)
        {
            if (personalizedPublication == null)
            {
                throw new ArgumentNullException(nameof(personalizedPublication));
            }

            // A parent list is required here, because a publication whose list link is null throws
            // NullReferenceException on this line.
            this.ListTitle = personalizedPublication.PersonalizedPublicationList.Title;
            this.RemoteId = personalizedPublication.RemoteId;
            this.CatalogueUrl = personalizedPublication.CatalogueUrl;
            this.Title = personalizedPublication.Title;
            this.Author = personalizedPublication.Author;
            this.CoverUrl = personalizedPublication.CoverUrl;
            this.IsEbook = personalizedPublication.IsEbook;
            this.IsAudiobook = personalizedPublication.IsAudiobook;
        }

        public string ListTitle { get; }

        public long RemoteId { get; }

        public string CatalogueUrl { get; }

        public string Title { get; }

        public string Author { get; }

        public string CoverUrl { get; }
        
        public bool IsEbook { get; }

        public bool IsAudiobook { get; }
    }
}
