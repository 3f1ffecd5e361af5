/*
 * Chooses the visual template for each entry in a search list by testing the bound item against a
 * fixed series of marker interfaces. It returns the template property that matches the first
 * interface found. The templates are assigned from outside through the public properties. A null
 * item, or one that matches none of the interfaces, is reported through LogReport and falls back
 * to UnknownTypeTemplate, so the list still shows something for it.
 */
using System.Runtime.CompilerServices;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Exceptions;
using Ralmetra.Search.Items;
using Microsoft.Maui.Controls;

namespace Ralmetra.Search.Controls;

public class SearchItemDataTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// A template property left unset makes OnSelectTemplate return null for items of that kind,
    /// because none of the branches checks for a missing template.
    /// </summary>
    public DataTemplate RecentlySearchedHeaderTemplate { get; set; }
    public DataTemplate RecentlySearchedItemTemplate { get; set; }
    public DataTemplate RecentlySearchedFooterTemplate { get; set; }
    public DataTemplate SearchResultGroupHeaderTemplate { get; set; }
    public DataTemplate SearchResultLocalBookTemplate { get; set; }
    public DataTemplate SearchResultRemoteBookTemplate { get; set; }
    public DataTemplate SearchResultRemoteCollectionTemplate { get; set; }
    public DataTemplate SearchResultSeeMoreFooterTemplate { get; set; }
    public DataTemplate SearchResultSeparatorTemplate { get; set; }
    public DataTemplate SearchResultRemoteErrorTemplate { get; set; }
    public DataTemplate SearchResultSearchInCatalogueTemplate { get; set; }
    public DataTemplate SearchActivityIndicatorTemplate { get; set; }
    public DataTemplate UnknownTypeTemplate { get; set; }
    
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        if(item == null)
        {
            // The exception carries no item here, since there is nothing to describe.
            this.LogReport(new SearchItemDataTemplateException(), nameof(OnSelectTemplate));

            return UnknownTypeTemplate;
        }

        DataTemplate template;

        // The checks run top to bottom and the first matching interface wins. For example, an item
        // that implements both ISearchResultSeeMoreItem and ISearchResultRemoteBookItem gets the
        // see-more footer. Reordering branches changes which template such items receive.
        if (item is IRecentlySearchedHeaderItem)
        {
            template = RecentlySearchedHeaderTemplate;
        }
        else if (item is IRecentlySearchedItem)
        {
            template = RecentlySearchedItemTemplate;
        }
        else if (item is IRecentlySearchedFooterItem)
        {
            template = RecentlySearchedFooterTemplate;
        }
        else if (item is ISearchResultGroupHeaderItem)
        {
            template = SearchResultGroupHeaderTemplate;
        }
        else if (item is ISearchResultLocalBookItem)
        {
            template = SearchResultLocalBookTemplate;
        }
        else if (item is ISearchResultSeparatorItem)
        {
            template = SearchResultSeparatorTemplate;
        }
        else if (item is ISearchResultSeeMoreItem)
        {
            template = SearchResultSeeMoreFooterTemplate;
        }
        else if (item is ISearchResultRemoteBookItem)
        {
            template = SearchResultRemoteBookTemplate;
        }
        else if (item is ISearchResultCollectionItem)
        {
            template = SearchResultRemoteCollectionTemplate;
        }
        else if (item is ISearchResultRemoteErrorItem)
        {
            template = SearchResultRemoteErrorTemplate;
        }
        else if (item is ISearchResultSearchInCatalogueItem)
        {
            template = SearchResultSearchInCatalogueTemplate;
        }
        else if (item is IActivityIndicatorItem)
        {
            template = SearchActivityIndicatorTemplate;
        }
        else
        {
            template = UnknownTemplateType(item);
        }

        return template;
        
    }

    /// <summary>
    /// This is the fallback for items that match no known interface. It passes the item into the
    /// exception so the report can identify the item's type, then returns the same template as the
    /// null case.
    /// </summary>
    private DataTemplate UnknownTemplateType(object item)
    {
        this.LogReport(new SearchItemDataTemplateUnknownTypeException(item), nameof(UnknownTemplateType));

        return UnknownTypeTemplate;
    }
}
