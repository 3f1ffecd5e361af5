/*
 * Holds an ordered list of text search hits plus the current hit, and steps forward or back
 * through them. The constructor indexes each result twice: by Id to its (result, position) pair,
 * and by position back to the Id. CurrentIndex finds the target's position, NextId and PrevId
 * shift it by one, and Select maps the shifted position back to an Id only if it exists.
 * Navigation assigns NavigationTarget through SetProperty, so bindings are notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Epub;
using Prism.Mvvm;
using Optional;
using Optional.Linq;
using Ralmetra.Core.Utils.Client.Extensions;

namespace Ralmetra.Viewer.Search;

public class SearchResults : BindableBase
{
    #region Fields

    private EpubTextSearchResult _navigationTarget;

    private readonly Dictionary<Guid, (EpubTextSearchResult results, int index)> _results = new();
    private readonly Dictionary<int, Guid> _indexes = new();

    #endregion

    public SearchResults(IEnumerable<EpubTextSearchResult> results, EpubTextSearchResult navigationTarget)
    {
        NavigationTarget = navigationTarget;
        results.Select((r, index) => (r, index)).ForEach(item =>
        {
            _results[item.r.Id] = item;
            _indexes[item.index] = item.r.Id;
        });

        NavigationTarget = navigationTarget;
    }

    #region Observable properties

    public EpubTextSearchResult NavigationTarget
    {
        get => _navigationTarget;

        private set => SetProperty(ref _navigationTarget, value);
    }

    #endregion

    #region Calculated properties

    /// <summary>
    /// The target must be one of the indexed results, or the dictionary lookup throws; a null
    /// target gives None.
    /// </summary>
    public Option<int> CurrentIndex => NavigationTarget
        .SomeNotNull()
        .Map(target => _results[target.Id].index);

    public bool HasNextResult => NextId.HasValue;

    public bool HasPrevResult => PrevId.HasValue;

    public Option<Guid> NextId => Select(currentIndex => currentIndex + 1);

    public Option<Guid> PrevId => Select(currentIndex => currentIndex - 1);
    
    /// <summary>
    /// With 3 results and current index 2, next gives 3, which is not in _indexes, so the result is
    /// None and HasNextResult is false; previous from 0 behaves the same way at -1.
    /// </summary>
    private Option<Guid> Select(Func<int, int> indexSelector)
    {
        return CurrentIndex
            .Map(indexSelector)
            .Where(nextIndex => _indexes.ContainsKey(nextIndex))
            .Select(nextIndex => _indexes[nextIndex]);
    }

    #endregion

    #region Public methods

    public void NavigateToNextResult()
    {
        NextId.MatchSome(id => NavigationTarget = _results[id].results);
    }

    public void NavigateToPrevResult()
    {
        PrevId.MatchSome(id => NavigationTarget = _results[id].results);
    }

    public int ResultsCount => _results.Count;

    /// <summary>
    /// Returns -1 when no target is set.
    /// </summary>
    public int CurrentTargetIndex => CurrentIndex.ValueOr(-1);

    #endregion
}
