/*
 * Returns a default linked ebook id with a list of errors, and reports success while no errors are
 * set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Core.Api3.AvailableFormats
{
    public class AvailableLinkedEbookResponseDTO
    {
        public AvailableLinkedEbookResponseDTO(long linkedEbookId)
        {
            DefaultLinkedEbookId = linkedEbookId;
            // Errors starts empty, so a new response reports success.
            Errors = Enumerable.Empty<string>();
        }

        public bool IsSuccess => !Errors.Any();
        public IEnumerable<string> Errors { get; set; }
        public long DefaultLinkedEbookId { get; set; }
    }
}
