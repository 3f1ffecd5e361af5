/*
 * Builds a fixed snapshot of a list: its title plus one PersonalizedPublicationDto for each of its
 * publications.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Mobile.Db.PersonalizedLists.Models
{
    public class PersonalizedPublicationListDto
    {
        public PersonalizedPublicationListDto(IPersonalizedPublicationList personalizedPublicationList)
        {
            if (personalizedPublicationList == null)
            {
                throw new ArgumentNullException(nameof(personalizedPublicationList));
            }

            this.Title = personalizedPublicationList.Title;
            
            // ToList runs the conversion at once, so later changes to the list's backlink do not
            // show up in the snapshot.
            Publications = personalizedPublicationList.Publications.Select(p => new PersonalizedPublicationDto(p))
                .ToList();
        }

        public string Title { get; }

        public IEnumerable<PersonalizedPublicationDto> Publications { get; }
    }
}
