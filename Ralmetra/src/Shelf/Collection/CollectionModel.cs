using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Publication;
using Prism.Mvvm;

namespace Ralmetra.Shelf.Collection
{
    /// <summary>
    /// One collection tile: its shelf, how many titles it holds and the covers of the first of
    /// them.
    /// </summary>
    public class CollectionModel : BindableBase, ICollectionModel
    {
        private const int CoversShown = 3;

        private readonly ICoverService _coverService;
        private bool _isSelected;

        public CollectionModel(IShelf shelf, ICoverService coverService)
        {
            Shelf = shelf;
            _coverService = coverService;
        }

        public IShelf Shelf { get; }

        public int PublicationsCount => Shelf.Publications.Count(p => !p.IsTrashed && !p.IsTts);

        public IEnumerable<string> Covers => Shelf.Publications
            .Where(p => !p.IsTrashed && !p.IsTts)
            .Take(CoversShown)
            .Select(p => _coverService.RetrieveCover(p).Path)
            .ToList();

        public bool IsSelected
        {
            get => _isSelected;
            private set => SetProperty(ref _isSelected, value);
        }

        public void OnCoversChanged()
        {
            RaisePropertyChanged(nameof(Covers));
            RaisePropertyChanged(nameof(PublicationsCount));
        }

        public void ToggleSelection() => IsSelected = !IsSelected;
    }
}
