/*
 * Plain holder for one issue of a periodical: its version, name, description, price as text and
 * cover URL, with no serialization logic.
 */
using System;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.IssueListItemNew" /> instead
    /// </summary>
    public class OldIssueDescription
    {
        public long Version { get; set; }

        public string IssueName { get; set; }

        public string Description { get; set; }

        public string Price { get; set; }

        public string CoverUrl { get; set; }
    }
}
