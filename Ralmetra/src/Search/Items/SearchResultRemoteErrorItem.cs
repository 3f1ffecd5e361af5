using Prism.Mvvm;

namespace Ralmetra.Search.Items
{
    /// <summary>
    /// Shown in place of remote results when the search failed; its button retries.
    /// </summary>
    public class SearchResultRemoteErrorItem : BindableBase, ISearchResultRemoteErrorItem
    {
        public SearchResultRemoteErrorItem(string messageText, string buttonText)
        {
            MessageText = messageText;
            ButtonText = buttonText;
        }

        public string MessageText { get; }
        public string ButtonText { get; }
    }
}
