using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Store
{
    /// <summary>
    /// A subscription package offered by the store; the platform's package derives from it.
    /// </summary>
    public class StorePackage
    {
        private readonly bool _allowFreeTrial;

        public StorePackage(string id, string title, string mainDescription, string secondaryDescription,
            bool isHighlighted, IEnumerable<StorePackageRowInfo> description, bool allowFreeTrial)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Title = title;
            MainDescription = mainDescription;
            SecondaryDescription = secondaryDescription;
            IsHighlighted = isHighlighted;
            Description = (description ?? throw new ArgumentNullException(nameof(description))).ToList();
            _allowFreeTrial = allowFreeTrial;
        }

        public string Id { get; }
        public string Title { get; }
        public string MainDescription { get; }
        public string SecondaryDescription { get; }
        public bool IsHighlighted { get; }
        public IReadOnlyList<StorePackageRowInfo> Description { get; }
        public virtual bool AllowFreeTrial => _allowFreeTrial;
    }
}
