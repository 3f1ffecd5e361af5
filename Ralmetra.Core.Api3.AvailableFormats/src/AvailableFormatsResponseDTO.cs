/*
 * Wraps the per-book format results with a list of errors, and reports success while that list is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Core.Api3.AvailableFormats
{
    public sealed class AvailableFormatsResponseDTO
    {
        public AvailableFormatsResponseDTO(List<AvailableFormatsDTO> bookFormats)
        {
            BookFormats = bookFormats;
            // Errors starts empty, so IsSuccess is true until a caller assigns errors.
            Errors = Enumerable.Empty<string>();
        }

        public List<AvailableFormatsDTO> BookFormats { get; }
        public IEnumerable<string> Errors { get; set; }
        /// <summary>
        /// This goes through Errors each time it is read, so setting Errors to null makes it throw.
        /// </summary>
        public bool IsSuccess => !Errors.Any();
    }
}
