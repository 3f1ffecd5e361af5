/*
 * Builds analytics events and sends them to EventsHub. Most nested event classes pair a private
 * constructor, which fills a Parameters dictionary under the shared key constants, with a static
 * Publish method that builds a fresh instance and hands it to the hub typed as LogEvent. Shared
 * base classes write their common keys first: publication fields, search item fields, a setting's
 * name with old and new values, or device idiom and orientation. Subclasses then append their own
 * keys, so a key can appear only once along each constructor chain. A few events reuse one static
 * instance, PushReceived is built by callers through public constructors, and the two setting
 * events publish only when the value actually changed.
 */
using Ralmetra.Core.Api3.Common;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralmetra.Mobile.Common.Events
{
    /// <summary>
    /// Key names are part of what analytics receives. Many are reused with other meanings, for
    /// example view_type holds a player source and value holds a color, percent or flag, so
    /// renaming a key changes several events at once.
    /// </summary>
    public static class AnalyticsEvents
    {
        /// <summary>
        /// The public keys are also read outside this class, so changing their text affects those
        /// readers too.
        /// </summary>
        public const string ActionParamName = "action";
        /// <summary>
        /// author is written by PublicationLogEvent and, by hand, by the review and share view
        /// events, which do not derive from it.
        /// </summary>
        public const string AuthorParamName = "author";
        /// <summary>
        /// content holds the quote text in QuoteNavigationRequested and the push message body in
        /// PushReceived.
        /// </summary>
        public const string ContentParamName = "content";
        /// <summary>
        /// collection_name is written only by PublicationAddedToCollection; the collection
        /// lifecycle events put the collection name under name instead.
        /// </summary>
        private const string CollectionNameParamName = "collection_name";
        /// <summary>
        /// count is written only by SearchSeeMoreRemoteRequested; the search item view events store
        /// their book count under publication_count, not here.
        /// </summary>
        private const string CountParamName = "count";
        /// <summary>
        /// description carries unrelated values depending on the event: a dashboard panel
        /// description, a push delivery status name, the combined device string of
        /// BluetoothDeviceConnected, and a button text on a configure view.
        /// </summary>
        private const string DescriptionParamName = "description";
        /// <summary>
        /// item_type holds a boxed ItemType in SearchSeeMoreRemoteRequested and a push rejection
        /// reason in PushReceived.
        /// </summary>
        private const string ItemTypeParamName = "item_type";
        /// <summary>
        /// list_title appears only in PersonalizedListPublicationClick, after the three publication
        /// keys.
        /// </summary>
        private const string ListTitleParamName = "list_title";
        /// <summary>
        /// name holds a collection name, a search item name, a setting name, a device name, or the
        /// string form of a push rejection, depending on the event.
        /// </summary>
        private const string NameParamName = "name";
        /// <summary>
        /// new_value is written by ratings, collection renames, setting changes, quote colors,
        /// shelf filter and sort changes, chip taps and push rejections, with int, string or
        /// generic T values.
        /// </summary>
        public const string NewValueParamName = "new_value";
        /// <summary>
        /// old_value pairs with new_value, but several events add it only when an Option has a
        /// value, so readers cannot assume both keys are present.
        /// </summary>
        public const string OldValueParamName = "old_value";
        /// <summary>
        /// publication_count is an int in CollectionRenamed and in every SearchItemViewRequested
        /// subclass.
        /// </summary>
        private const string PublicationCountParamName = "publication_count";
        /// <summary>
        /// reading_progress is stored as the int the caller passes, with no range check.
        /// </summary>
        private const string ReadingProgressParamName = "reading_progress";
        /// <summary>
        /// remote_id is a boxed long in the publication and search events, but PushReceived stores
        /// a string registration id under the same key.
        /// </summary>
        private const string RemoteIdParamName = "remote_id";
        /// <summary>
        /// search_phrase is written by the search events and by
        /// ViewerSearchItemNavigationRequested, as the caller's raw string.
        /// </summary>
        private const string SearchPhraseParamName = "search_phrase";
        /// <summary>
        /// The value is the key share_service_name even though the constant name lacks the
        /// ParamName suffix; it holds a share target or a push token type.
        /// </summary>
        private const string ShareServiceName = "share_service_name";
        /// <summary>
        /// title holds a publication title, a dashboard panel title, a player item title, a push
        /// title or a screen title, depending on the event.
        /// </summary>
        private const string TitleParamName = "title";
        /// <summary>
        /// item_title names the table of contents entry or bookmark the user navigated to.
        /// </summary>
        private const string ItemTitleParamName = "item_title";
        /// <summary>
        /// value is the most reused key: it holds an int jump interval, a double percent, a bool
        /// dialog result, a string color, status or query, a boxed PresentationMode, or a bracketed
        /// language list.
        /// </summary>
        private const string ValueParamName = "value";
        /// <summary>
        /// view_type holds a ShelfViewType name, a player source, a purchase or review screen, or a
        /// configure screen kind.
        /// </summary>
        private const string ViewTypeParamName = "view_type";
        /// <summary>
        /// device_idiom and orientation are written only by ViewerOrientationEvent, and only with
        /// its four fixed strings.
        /// </summary>
        private const string DeviceIdiomParamName = "device_idiom";
        private const string OrientationParamName = "orientation";

        /// <summary>
        /// ScreenShown does not derive from LogEvent and is published under its own type, so
        /// handlers that listen for LogEvent do not receive it.
        /// </summary>
        public class ScreenShown
        {
            /// <summary>
            /// The constructor is private, so Publish is the only way to build this event;
            /// screenName is stored without a null check.
            /// </summary>
            private ScreenShown(string screenName)
            {
                ScreenName = screenName;
            }

            /// <summary>
            /// The screen name is the only data this event carries; it has no Name or Parameters,
            /// because it does not derive from LogEvent.
            /// </summary>
            public string ScreenName { get; }

            /// <summary>
            /// Each call builds a new ScreenShown, so no state is shared between screen events.
            /// </summary>
            public static void Publish(string screenName)
            {
                // Published with its runtime type and not as LogEvent, unlike every other event
                // here.
                EventsHub.Publish(new ScreenShown(screenName));
            }
        }


        /// <summary>
        /// Base class for every analytics event sent through EventsHub as LogEvent. Name is the
        /// event id, and Parameters holds key to value pairs that subclasses fill in their
        /// constructors.
        /// </summary>
        public abstract class LogEvent
        {
            /// <summary>
            /// The name is stored as given with no check; every subclass passes a literal
            /// snake_case string.
            /// </summary>
            protected LogEvent(string name)
            {
                Name = name;
                // Each event has its own dictionary. Parameters.Add throws on a duplicate key, so
                // a subclass must not add a key its base has already written.
                Parameters = new Dictionary<string, object>();
            }

            /// <summary>
            /// Name is set once in the constructor and is the event id that analytics receives.
            /// </summary>
            public string Name { get; }
            /// <summary>
            /// The property exposes the dictionary itself, so code holding a published event can
            /// still add or remove entries in it.
            /// </summary>
            public IDictionary<string, object> Parameters { get; }
        }

        /// <summary>
        /// Base class for events about one publication. It always writes title, author and
        /// remote_id, so subclasses must not add these keys again.
        /// </summary>
        public abstract class PublicationLogEvent : LogEvent
        {
            /// <summary>
            /// The base constructor runs before the subclass body, so title, author and remote_id
            /// always come before any key a subclass adds.
            /// </summary>
            protected PublicationLogEvent(string name, string title, string author, long remoteId) : base(name)
            {
                // A null title or author is stored as a null value, since Dictionary accepts null
                // values; only a null key would throw.
                Parameters.Add(TitleParamName, title);
                Parameters.Add(AuthorParamName, author);
                Parameters.Add(RemoteIdParamName, remoteId);
            }
        }

        /// <summary>
        /// Carries the tapped dashboard panel's title and description and the action that was
        /// chosen, all as unchecked strings.
        /// </summary>
        public class DashboardPanelActionClick : LogEvent
        {
            private DashboardPanelActionClick(string title, string description, string action) : base("dashboard_panel_action_click")
            {
                Parameters.Add(TitleParamName, title);
                Parameters.Add(DescriptionParamName, description);
                Parameters.Add(ActionParamName, action);
            }

            /// <summary>
            /// Publish builds a new instance on every call, so each published event has its own
            /// dictionary.
            /// </summary>
            public static void Publish(string title, string description, string action)
            {
                // The generic argument is LogEvent so that subscribers to the base type receive
                // every derived event.
                EventsHub.Publish<LogEvent>(new DashboardPanelActionClick(title, description, action));
            }
        }

        /// <summary>
        /// Adds the list the publication was tapped in to the usual publication keys.
        /// </summary>
        public class PersonalizedListPublicationClick : PublicationLogEvent
        {
            private PersonalizedListPublicationClick(string listTitle, string title, string author, long remoteId)
                : base("personalized_list_publication_click", title, author, remoteId)
            {
                // list_title goes in after title, author and remote_id, which the base constructor
                // has already written.
                Parameters.Add(ListTitleParamName, listTitle);
            }

            public static void Publish(string listTitle, string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new PersonalizedListPublicationClick(listTitle, title, author, remoteId));
            }
        }

        /// <summary>
        /// Adds nothing to the base, so the event has exactly title, author and remote_id.
        /// </summary>
        public class RecentlyReadPublicationClick : PublicationLogEvent
        {
            private RecentlyReadPublicationClick(string title, string author, long remoteId) : base("recently_read_publication_click", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new RecentlyReadPublicationClick(title, author, remoteId));
            }
        }

        public class PublicationRated : PublicationLogEvent
        {
            /// <summary>
            /// newRating is required, while oldRating is an Option so that a first rating can be
            /// told apart from a change.
            /// </summary>
            private PublicationRated(string title, string author, long remoteId, int newRating, Optional.Option<int> oldRating)
                : base("publication_rated", title, author, remoteId)
            {
                // For example, changing a rating from 3 to 4 sends new_value 4 and old_value 3,
                // while a first rating of 5 sends only new_value 5.
                Parameters.Add(NewValueParamName, newRating);
                // old_value is added only when a previous rating exists. A first rating sends
                // new_value alone and has no old_value key.
                oldRating.MatchSome(x => Parameters.Add(OldValueParamName, x));
            }

            public static void Publish(string title, string author, long remoteId, int newRating, Optional.Option<int> oldRating)
            {
                EventsHub.Publish<LogEvent>(new PublicationRated(title, author, remoteId, newRating, oldRating));
            }
        }

        public class PublicationMarkedAsRead : PublicationLogEvent
        {
            private PublicationMarkedAsRead(string title, string author, long remoteId, int readingProgress)
                : base("publication_marked_as_read", title, author, remoteId)
            {
                // Reading progress is an int stored as passed; the base keys come first.
                Parameters.Add(ReadingProgressParamName, readingProgress);
            }

            public static void Publish(string title, string author, long remoteId, int readingProgress)
            {
                EventsHub.Publish<LogEvent>(new PublicationMarkedAsRead(title, author, remoteId, readingProgress));
            }
        }

        public class PublicationAddedToCollection : PublicationLogEvent
        {
            private PublicationAddedToCollection(string title, string author, long remoteId, string collectionName)
                : base("publication_added_to_collection", title, author, remoteId)
            {
                // The target collection's name uses collection_name here, not name, which the
                // collection events use.
                Parameters.Add(CollectionNameParamName, collectionName);
            }

            public static void Publish(string title, string author, long remoteId, string collectionName)
            {
                EventsHub.Publish<LogEvent>(new PublicationAddedToCollection(title, author, remoteId, collectionName));
            }
        }

        /// <summary>
        /// Carries only the three publication keys; the event name alone tells it apart from the
        /// other plain publication events.
        /// </summary>
        public class PublicationFilesRemoved : PublicationLogEvent
        {
            private PublicationFilesRemoved(string title, string author, long remoteId)
                : base("publication_files_removed", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new PublicationFilesRemoved(title, author, remoteId));
            }
        }

        public class PublicationMovedToTrash : PublicationLogEvent
        {
            private PublicationMovedToTrash(string title, string author, long remoteId)
                : base("publication_moved_to_trash", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new PublicationMovedToTrash(title, author, remoteId));
            }
        }

        public class PublicationOpenInCatalogueRequested : PublicationLogEvent
        {
            private PublicationOpenInCatalogueRequested(string title, string author, long remoteId)
                : base("publication_open_in_catalogue_requested", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new PublicationOpenInCatalogueRequested(title, author, remoteId));
            }
        }

        /// <summary>
        /// Download request, open request and the two downloaded events below all share the same
        /// three keys; only the event name differs.
        /// </summary>
        public class PublicationDownloadRequested : PublicationLogEvent
        {
            private PublicationDownloadRequested(string title, string author, long remoteId)
                : base("publication_download_requested", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new PublicationDownloadRequested(title, author, remoteId));
            }
        }

        public class PublicationOpenRequested : PublicationLogEvent
        {
            private PublicationOpenRequested(string title, string author, long remoteId)
                : base("publication_open_requested", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new PublicationOpenRequested(title, author, remoteId));
            }
        }

        /// <summary>
        /// The audiobook and ebook download events are separate names with identical keys, so the
        /// format is known only from the name.
        /// </summary>
        public class AudiobookDownloaded : PublicationLogEvent
        {
            private AudiobookDownloaded(string title, string author, long remoteId)
                : base("audiobook_downloaded", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new AudiobookDownloaded(title, author, remoteId));
            }
        }

        public class EbookDownloaded : PublicationLogEvent
        {
            private EbookDownloaded(string title, string author, long remoteId)
                : base("ebook_downloaded", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new EbookDownloaded(title, author, remoteId));
            }
        }

        public class CollectionCreated : LogEvent
        {
            /// <summary>
            /// The new collection's name is the only parameter.
            /// </summary>
            private CollectionCreated(string name) : base("collection_created")
            {
                Parameters.Add(NameParamName, name);
            }

            public static void Publish(string name)
            {
                EventsHub.Publish<LogEvent>(new CollectionCreated(name));
            }
        }

        public class CollectionMarkedAsRemoved : LogEvent
        {
            /// <summary>
            /// Removal is logged by collection name alone, with no count or id.
            /// </summary>
            private CollectionMarkedAsRemoved(string name) : base("collection_marked_as_removed")
            {
                Parameters.Add(NameParamName, name);
            }

            public static void Publish(string name)
            {
                EventsHub.Publish<LogEvent>(new CollectionMarkedAsRemoved(name));
            }
        }

        public class CollectionRenamed : LogEvent
        {
            /// <summary>
            /// For example, renaming "Fantasy" to "Sci-fi" with 12 books sends old_value "Fantasy",
            /// new_value "Sci-fi" and publication_count 12.
            /// </summary>
            private CollectionRenamed(string oldName, string newName, int publicationCount) : base("collection_renamed")
            {
                Parameters.Add(OldValueParamName, oldName);
                Parameters.Add(NewValueParamName, newName);
                Parameters.Add(PublicationCountParamName, publicationCount);
            }

            public static void Publish(string oldName, string newName, int publicationCount)
            {
                EventsHub.Publish<LogEvent>(new CollectionRenamed(oldName, newName, publicationCount));
            }
        }

        public class ShelfViewTypeChanged : LogEvent
        {
            /// <summary>
            /// ShelfViewType is the only parameter, sent as its enum name.
            /// </summary>
            private ShelfViewTypeChanged(ShelfViewType viewType) : base("shelf_view_type_changed")
            {
                // The view type is stored as its enum name and not the boxed enum.
                Parameters.Add(ViewTypeParamName, viewType.ToString());
            }

            public static void Publish(ShelfViewType viewType)
            {
                EventsHub.Publish<LogEvent>(new ShelfViewTypeChanged(viewType));
            }
        }

        public abstract class SearchItemViewRequested : LogEvent
        {
            /// <summary>
            /// The constructor is protected, and each subclass passes its own event name with the
            /// shared search fields.
            /// </summary>
            protected SearchItemViewRequested(string eventName, string searchPhrase, string name, int bookCount, long remoteId)
                : base(eventName)
            {
                // search_phrase is written first here, while SearchBookViewRequested writes it
                // after its publication keys.
                Parameters.Add(SearchPhraseParamName, searchPhrase);
                Parameters.Add(NameParamName, name);
                // The book count is stored under publication_count, the same key CollectionRenamed
                // uses for its size.
                Parameters.Add(PublicationCountParamName, bookCount);
                // remote_id is a boxed long, the same type PublicationLogEvent uses.
                Parameters.Add(RemoteIdParamName, remoteId);
            }
        }

        /// <summary>
        /// Author, publisher and cycle results share the five keys of SearchItemViewRequested and
        /// differ only in event name.
        /// </summary>
        public class SearchAuthorViewRequested : SearchItemViewRequested
        {
            private SearchAuthorViewRequested(string searchPhrase, string name, int bookCount, long remoteId)
                : base("search_author_view_requested", searchPhrase, name, bookCount, remoteId)
            {
            }

            public static void Publish(string searchPhrase, string name, int bookCount, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new SearchAuthorViewRequested(searchPhrase, name, bookCount, remoteId));
            }
        }

        public class SearchPublisherViewRequested : SearchItemViewRequested
        {
            private SearchPublisherViewRequested(string searchPhrase, string name, int bookCount, long remoteId)
                : base("search_publisher_view_requested", searchPhrase, name, bookCount, remoteId)
            {
            }

            public static void Publish(string searchPhrase, string name, int bookCount, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new SearchPublisherViewRequested(searchPhrase, name, bookCount, remoteId));
            }
        }

        /// <summary>
        /// The book result derives from PublicationLogEvent rather than SearchItemViewRequested, so
        /// it sends title and author instead of name and publication_count.
        /// </summary>
        public class SearchBookViewRequested : PublicationLogEvent
        {
            private SearchBookViewRequested(string searchPhrase, string title, string author, long remoteId)
                : base("search_book_view_requested", title, author, remoteId)
            {
                // search_phrase is added last, after title, author and remote_id.
                Parameters.Add(SearchPhraseParamName, searchPhrase);
            }

            public static void Publish(string searchPhrase, string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new SearchBookViewRequested(searchPhrase, title, author, remoteId));
            }
        }

        public class SearchCycleViewRequested : SearchItemViewRequested
        {
            private SearchCycleViewRequested(string searchPhrase, string name, int bookCount, long remoteId)
                : base("search_cycle_view_requested", searchPhrase, name, bookCount, remoteId)
            {
            }

            public static void Publish(string searchPhrase, string name, int bookCount, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new SearchCycleViewRequested(searchPhrase, name, bookCount, remoteId));
            }
        }

        public class SearchSeeMoreRemoteRequested : LogEvent
        {
            /// <summary>
            /// The search phrase, the result type and a count are sent; count uses its own key,
            /// unlike publication_count in the search item events.
            /// </summary>
            private SearchSeeMoreRemoteRequested(string searchPhrase, ItemType itemType, int count)
                : base("search_see_more_remote_requested")
            {
                Parameters.Add(SearchPhraseParamName, searchPhrase);
                // The ItemType enum is stored boxed, not as a string, unlike ShelfViewTypeChanged,
                // which calls ToString.
                Parameters.Add(ItemTypeParamName, itemType);
                // count is stored as the int passed, with no check.
                Parameters.Add(CountParamName, count);
            }

            public static void Publish(string searchPhrase, ItemType itemType, int count)
            {
                EventsHub.Publish<LogEvent>(new SearchSeeMoreRemoteRequested(searchPhrase, itemType, count));
            }
        }

        /// <summary>
        /// Carries only its name; Parameters stays empty.
        /// </summary>
        public class SyncRequested : LogEvent
        {
            private SyncRequested() : base("sync_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new SyncRequested());
            }
        }

        /// <summary>
        /// Logout, the four error report events and the other parameterless events below all leave
        /// Parameters empty.
        /// </summary>
        public class LogoutRequested : LogEvent
        {
            private LogoutRequested() : base("logout_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new LogoutRequested());
            }
        }

        public class ReportErrorRequested : LogEvent
        {
            private ReportErrorRequested() : base("report_error_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new ReportErrorRequested());
            }
        }

        public class ReportErrorCancelRequested : LogEvent
        {
            private ReportErrorCancelRequested() : base("report_error_cancel_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new ReportErrorCancelRequested());
            }
        }

        public class ReportErrorSendMessageRequested : LogEvent
        {
            private ReportErrorSendMessageRequested() : base("report_error_send_message_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new ReportErrorSendMessageRequested());
            }
        }

        public class ReportErrorSendReportRequested : LogEvent
        {
            private ReportErrorSendReportRequested() : base("report_error_send_report_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new ReportErrorSendReportRequested());
            }
        }

        /// <summary>
        /// Adds the table of contents entry's title after the publication keys.
        /// </summary>
        public class TocItemNavigationRequested : PublicationLogEvent
        {
            private TocItemNavigationRequested(string title, string author, long remoteId, string itemTitle)
                : base("toc_item_navigation_requested", title, author, remoteId)
            {
                // item_title is the same key BookmarkNavigationRequested uses for the bookmark's
                // title.
                Parameters.Add(ItemTitleParamName, itemTitle);
            }

            public static void Publish(string title, string author, long remoteId, string itemTitle)
            {
                EventsHub.Publish<LogEvent>(new TocItemNavigationRequested(title, author, remoteId, itemTitle));
            }
        }

        /// <summary>
        /// Bookmark creation and removal carry only the publication keys, with nothing identifying
        /// the bookmark itself.
        /// </summary>
        public class BookmarkCreated : PublicationLogEvent
        {
            private BookmarkCreated(string title, string author, long remoteId)
                : base("bookmark_created", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new BookmarkCreated(title, author, remoteId));
            }
        }

        public class BookmarkMarkedAsRemoved : PublicationLogEvent
        {
            private BookmarkMarkedAsRemoved(string title, string author, long remoteId)
                : base("bookmark_marked_as_removed", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new BookmarkMarkedAsRemoved(title, author, remoteId));
            }
        }

        public class BookmarkNavigationRequested : PublicationLogEvent
        {
            private BookmarkNavigationRequested(string title, string author, long remoteId, string itemTitle)
                : base("bookmark_navigation_requested", title, author, remoteId)
            {
                Parameters.Add(ItemTitleParamName, itemTitle);
            }

            public static void Publish(string title, string author, long remoteId, string itemTitle)
            {
                EventsHub.Publish<LogEvent>(new BookmarkNavigationRequested(title, author, remoteId, itemTitle));
            }
        }

        public class QuoteCreated : PublicationLogEvent
        {
            /// <summary>
            /// The color arrives as a string and is stored under value without conversion.
            /// </summary>
            private QuoteCreated(string title, string author, long remoteId, string color)
                : base("quote_created", title, author, remoteId)
            {
                // The quote color is stored under the generic value key.
                Parameters.Add(ValueParamName, color);
            }

            public static void Publish(string title, string author, long remoteId, string color)
            {
                EventsHub.Publish<LogEvent>(new QuoteCreated(title, author, remoteId, color));
            }
        }

        public class QuoteUpdated : PublicationLogEvent
        {
            /// <summary>
            /// Same keys as QuoteCreated: the publication fields plus the color under value.
            /// </summary>
            private QuoteUpdated(string title, string author, long remoteId, string color)
                : base("quote_updated", title, author, remoteId)
            {
                Parameters.Add(ValueParamName, color);
            }

            public static void Publish(string title, string author, long remoteId, string color)
            {
                EventsHub.Publish<LogEvent>(new QuoteUpdated(title, author, remoteId, color));
            }
        }

        public class QuoteColorPicked : LogEvent
        {
            /// <summary>
            /// Color picks are not tied to a publication, so this derives from LogEvent and carries
            /// only the color keys.
            /// </summary>
            private QuoteColorPicked(string newColor, Optional.Option<string> oldColor)
                : base("quote_color_picked")
            {
                // new_value is always added, before the optional old_value.
                Parameters.Add(NewValueParamName, newColor);
                // old_value is present only when a previous color is given. The one-argument
                // overload below always leaves it out.
                oldColor.MatchSome(value => Parameters.Add(OldValueParamName, value));
            }

            /// <summary>
            /// Callers that know the previous color pass it wrapped in an Option; an empty Option
            /// gives the same result as the one-argument overload.
            /// </summary>
            public static void Publish(string newColor, Optional.Option<string> oldColor)
            {
                EventsHub.Publish<LogEvent>(new QuoteColorPicked(newColor, oldColor));
            }

            public static void Publish(string newColor)
            {
                // Convenience overload for picking a color when there is no prior color. It
                // forwards Option.None, so no old_value key is sent.
                Publish(newColor, Optional.Option.None<string>());
            }
        }

        /// <summary>
        /// The quote text goes under content after the publication keys.
        /// </summary>
        public class QuoteNavigationRequested : PublicationLogEvent
        {
            private QuoteNavigationRequested(string title, string author, long remoteId, string content)
                : base("quote_navigation_requested", title, author, remoteId)
            {
                Parameters.Add(ContentParamName, content);
            }

            public static void Publish(string title, string author, long remoteId, string content)
            {
                EventsHub.Publish<LogEvent>(new QuoteNavigationRequested(title, author, remoteId, content));
            }
        }

        public class QuoteMarkedAsRemoved : PublicationLogEvent
        {
            private QuoteMarkedAsRemoved(string title, string author, long remoteId)
                : base("quote_marked_as_removed", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new QuoteMarkedAsRemoved(title, author, remoteId));
            }
        }

        public class PublicationJumpToPercentRequested : PublicationLogEvent
        {
            /// <summary>
            /// The percent is passed as a double with no range check and stored under value.
            /// </summary>
            private PublicationJumpToPercentRequested(string title, string author, long remoteId, double percent)
                : base("publication_jump_to_percent_requested", title, author, remoteId)
            {
                // The percent is stored as a double under value, with no rounding.
                Parameters.Add(ValueParamName, percent);
            }

            public static void Publish(string title, string author, long remoteId, double percent)
            {
                EventsHub.Publish<LogEvent>(new PublicationJumpToPercentRequested(title, author, remoteId, percent));
            }
        }

        /// <summary>
        /// Carries only the publication keys.
        /// </summary>
        public class PublicationPreviousPositionRequested : PublicationLogEvent
        {
            private PublicationPreviousPositionRequested(string title, string author, long remoteId)
                : base("publication_previous_position_requested", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new PublicationPreviousPositionRequested(title, author, remoteId));
            }
        }

        /// <summary>
        /// The player and viewer navigation events carry no parameters and no publication fields.
        /// </summary>
        public class NavigateToPlayerRequested : LogEvent
        {
            private NavigateToPlayerRequested() : base("navigate_to_player_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new NavigateToPlayerRequested());
            }
        }

        public class NavigateToViewerRequested : LogEvent
        {
            private NavigateToViewerRequested() : base("navigate_to_viewer_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new NavigateToViewerRequested());
            }
        }

        public class ViewerSearchItemNavigationRequested : PublicationLogEvent
        {
            /// <summary>
            /// The in-book search phrase goes under search_phrase after the publication keys.
            /// </summary>
            private ViewerSearchItemNavigationRequested(string title, string author, long remoteId, string searchPhrase)
                : base("viewer_search_item_navigation_requested", title, author, remoteId)
            {
                Parameters.Add(SearchPhraseParamName, searchPhrase);
            }

            public static void Publish(string title, string author, long remoteId, string searchPhrase)
            {
                EventsHub.Publish<LogEvent>(new ViewerSearchItemNavigationRequested(title, author, remoteId, searchPhrase));
            }
        }

        /// <summary>
        /// Base class for setting changes. It writes name, old_value and new_value. The values are
        /// boxed as T, so value types keep their own type in the dictionary and are not turned into
        /// strings.
        /// </summary>
        public abstract class SettingChangedEvent<T> : LogEvent
        {
            /// <summary>
            /// For example, name "speed" with old 1.0 and new 1.5 stores the two doubles boxed;
            /// with a string T, null old or new values are stored as null.
            /// </summary>
            protected SettingChangedEvent(string eventName, string name, T oldValue, T newValue) : base(eventName)
            {
                Parameters.Add(NameParamName, name);
                Parameters.Add(OldValueParamName, oldValue);
                Parameters.Add(NewValueParamName, newValue);
            }
        }

        /// <summary>
        /// The concrete T is chosen at the call site, so each setting type gets its own closed
        /// generic class; the type has no plain Publish method.
        /// </summary>
        public class PlayerSettingChanged<T> : SettingChangedEvent<T>
        {
            private PlayerSettingChanged(string name, T oldValue, T newValue) : base("player_setting_changed", name, oldValue, newValue)
            {
            }

            /// <summary>
            /// For example, PublishOnChange("speed", 1.0, 1.0) publishes nothing, while ("speed",
            /// 1.0, 1.5) publishes; for reference types the comparison uses the type's own Equals.
            /// </summary>
            public static void PublishOnChange(string name, T oldValue, T newValue)
            {
                // The event is published only when the values differ under
                // EqualityComparer<T>.Default. Calling this with an unchanged setting is a no-op,
                // and two nulls count as equal.
                if (!EqualityComparer<T>.Default.Equals(oldValue, newValue))
                {
                    EventsHub.Publish<LogEvent>(new PlayerSettingChanged<T>(name, oldValue, newValue));
                }
            }
        }

        /// <summary>
        /// Same shape as PlayerSettingChanged, but under the viewer_setting_changed event name.
        /// </summary>
        public class ViewerSettingChanged<T> : SettingChangedEvent<T>
        {
            private ViewerSettingChanged(string name, T oldValue, T newValue) : base("viewer_setting_changed", name, oldValue, newValue)
            {
            }

            public static void PublishOnChange(string name, T oldValue, T newValue)
            {
                // Same rule as the player variant: an unchanged value, including null to null, is
                // not logged.
                if (!EqualityComparer<T>.Default.Equals(oldValue, newValue))
                {
                    EventsHub.Publish<LogEvent>(new ViewerSettingChanged<T>(name, oldValue, newValue));
                }
            }
        }

        public class PlayerJumpBackwardRequested : LogEvent
        {
            /// <summary>
            /// interval is not range checked, so zero or negative values are stored as given.
            /// </summary>
            private PlayerJumpBackwardRequested(int interval, string source) : base("player_jump_backward_requested")
            {
                // source is required and is stored under the view_type key. A null value throws
                // before anything is published.
                if (source == null)
                    throw new ArgumentNullException(nameof(source));

                // For example, Publish(15, "lock_screen") sends value 15 and view_type
                // "lock_screen".
                Parameters.Add(ValueParamName, interval);
                // The player source is stored under view_type.
                Parameters.Add(ViewTypeParamName, source);
            }

            /// <summary>
            /// The null check runs in the constructor, so a null source throws out of Publish and
            /// EventsHub is never called.
            /// </summary>
            public static void Publish(int interval, string source)
            {
                EventsHub.Publish<LogEvent>(new PlayerJumpBackwardRequested(interval, source));
            }
        }

        public class PlayerJumpForwardRequested : LogEvent
        {
            private PlayerJumpForwardRequested(int interval, string source) : base("player_jump_forward_requested")
            {
                // Same required source check as the backward jump. interval goes under value,
                // source under view_type.
                if (source == null)
                    throw new ArgumentNullException(nameof(source));

                Parameters.Add(ValueParamName, interval);
                Parameters.Add(ViewTypeParamName, source);
            }

            /// <summary>
            /// Mirrors the backward jump exactly, down to the keys, the check and the order of
            /// writes.
            /// </summary>
            public static void Publish(int interval, string source)
            {
                EventsHub.Publish<LogEvent>(new PlayerJumpForwardRequested(interval, source));
            }
        }


        public class PlayerPauseRequested : LogEvent
        {
            /// <summary>
            /// view_type is written before title, the reverse of the order the publication events
            /// use.
            /// </summary>
            private PlayerPauseRequested(string source, string title) : base("player_pause_requested")
            {
                // source must not be null, but title is not checked and can be null.
                if (source == null)
                    throw new ArgumentNullException(nameof(source));

                Parameters.Add(ViewTypeParamName, source);
                Parameters.Add(TitleParamName, title);
            }

            public static void Publish(string source, string title)
            {
                EventsHub.Publish<LogEvent>(new PlayerPauseRequested(source, title));
            }
        }

        public class PlayerPlayRequested : LogEvent
        {
            private PlayerPlayRequested(string source, string title) : base("player_play_requested")
            {
                // source must not be null, but title is not checked and can be null.
                if (source == null)
                    throw new ArgumentNullException(nameof(source));

                Parameters.Add(ViewTypeParamName, source);
                Parameters.Add(TitleParamName, title);
            }

            /// <summary>
            /// Play uses the same keys and null rule as pause and differs only in event name.
            /// </summary>
            public static void Publish(string source, string title)
            {
                EventsHub.Publish<LogEvent>(new PlayerPlayRequested(source, title));
            }
        }

        public class PlayerPreviousChapterRequested : LogEvent
        {
            private PlayerPreviousChapterRequested(string source, string title) : base("player_previous_chapter_requested")
            {
                // source must not be null. title defaults to an empty string in Publish, so the
                // key is always present.
                if (source == null)
                    throw new ArgumentNullException(nameof(source));

                Parameters.Add(ViewTypeParamName, source);
                Parameters.Add(TitleParamName, title);
            }

            /// <summary>
            /// The empty string default applies only when the argument is omitted; an explicit null
            /// still reaches the dictionary as a null value.
            /// </summary>
            public static void Publish(string source, string title = "")
            {
                EventsHub.Publish<LogEvent>(new PlayerPreviousChapterRequested(source, title));
            }
        }

        public class PlayerNextChapterRequested : LogEvent
        {
            private PlayerNextChapterRequested(string source, string title) : base("player_next_chapter_requested")
            {
                // source must not be null. title defaults to an empty string in Publish, so the
                // key is always present.
                if (source == null)
                    throw new ArgumentNullException(nameof(source));

                Parameters.Add(ViewTypeParamName, source);
                Parameters.Add(TitleParamName, title);
            }

            /// <summary>
            /// Like the previous chapter event, an omitted title becomes "", while a null passes
            /// through unchanged.
            /// </summary>
            public static void Publish(string source, string title = "")
            {
                EventsHub.Publish<LogEvent>(new PlayerNextChapterRequested(source, title));
            }
        }

        /// <summary>
        /// Logs that a jump was requested but sends no target position.
        /// </summary>
        public class PlayerJumpToPositionRequested : LogEvent
        {
            private PlayerJumpToPositionRequested() : base("player_jump_to_position_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new PlayerJumpToPositionRequested());
            }
        }

        /// <summary>
        /// Showing and hiding the car mode are two separate parameterless events.
        /// </summary>
        public class PlayerShowCarModeRequested : LogEvent
        {
            private PlayerShowCarModeRequested() : base("player_show_car_mode_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new PlayerShowCarModeRequested());
            }
        }

        public class PlayerHideCarModeRequested : LogEvent
        {
            private PlayerHideCarModeRequested() : base("player_hide_car_mode_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new PlayerHideCarModeRequested());
            }
        }

        /// <summary>
        /// The three rate app prompt events carry no parameters; which button was used is known
        /// only from the event name.
        /// </summary>
        public class RateAppSendFeedbackRequested : LogEvent
        {
            private RateAppSendFeedbackRequested() : base("rate_app_send_feedback_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new RateAppSendFeedbackRequested());
            }
        }

        public class RateAppRateRequested : LogEvent
        {
            private RateAppRateRequested() : base("rate_app_rate_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new RateAppRateRequested());
            }
        }

        public class RateAppCancelRequested : LogEvent
        {
            private RateAppCancelRequested() : base("rate_app_cancel_requested")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new RateAppCancelRequested());
            }
        }

        /// <summary>
        /// The four constructors form one chain ending at the base overload, so any instance always
        /// has description and share_service_name, with other keys depending on the overload used.
        /// </summary>
        public class PushReceived : LogEvent
        {
            /// <summary>
            /// Unlike the other events, every PushReceived constructor is public and the class has
            /// no Publish method, so the caller creates the instance and sends it to the hub.
            /// </summary>
            public PushReceived(ReceivedPushStatus status, Optional.Option<string> registrationId, string pushActionType,
                string pushActionParam, string title, string content, PushTokenType tokenType)
                : this(status, registrationId, pushActionType, pushActionParam, tokenType)
            {
                // title and content are added after action and value, which the chained overload
                // has already written.
                Parameters.Add(TitleParamName, title);
                Parameters.Add(ContentParamName, content);
            }

            /// <summary>
            /// This overload unpacks the message into the title/content overload, which chains to
            /// the action overload and then to the base overload. Parameters are therefore added in
            /// the order description, remote_id, share_service_name, action, value, title, content,
            /// and only then the rejection fields.
            /// </summary>
            public PushReceived(ReceivedPushStatus status, Optional.Option<string> registrationId, Message message,
                Optional.Option<PushRejection> rejection, PushTokenType tokenType)
                : this(status, registrationId, message.ActionType.ToString(), message.ActionParam, message.Title, message.Content, tokenType)
            {
                // Rejection details reuse generic keys: item_type holds the reason, name holds the
                // rejection's string form, and old_value and new_value hold the current and
                // expected values. Each of the last two is added only when present.
                rejection.MatchSome(pushRejection =>
                {
                    // The reason is stored in whatever form Reason has, not through ToString,
                    // while name right after it holds the whole rejection's ToString result.
                    Parameters.Add(ItemTypeParamName, pushRejection.Reason);
                    Parameters.Add(NameParamName, pushRejection.ToString());
                    // Each of old_value and new_value is added only when the rejection carries
                    // that value, so a rejection can send neither, one or both.
                    pushRejection.CurrentValue.MatchSome(currValue => Parameters.Add(OldValueParamName, currValue));
                    pushRejection.ExpectedValue.MatchSome(expectedValue => Parameters.Add(NewValueParamName, expectedValue));
                });
            }

            /// <summary>
            /// This overload takes the action already as strings; the message overload gets them
            /// from message.ActionType.ToString() and message.ActionParam.
            /// </summary>
            public PushReceived(ReceivedPushStatus status, Optional.Option<string> registrationId, string pushActionType,
                string pushActionParam, PushTokenType tokenType)
                : this(status, registrationId, tokenType)
            {
                // The push action type goes under action and its parameter under value, both as
                // unchecked strings.
                Parameters.Add(ActionParamName, pushActionType);
                Parameters.Add(ValueParamName, pushActionParam);
            }

            /// <summary>
            /// The base overload starts the chain, writing description, an optional remote_id and
            /// share_service_name in that order before any chained overload adds more.
            /// </summary>
            public PushReceived(ReceivedPushStatus status, Optional.Option<string> registrationId, PushTokenType tokenType) : base("push_received")
            {
                // The delivery status is stored under description and the token type under
                // share_service_name, both as enum names. Any consumer must read these keys with
                // these meanings.
                Parameters.Add(DescriptionParamName, status.ToString());
                // remote_id is added only when a registration id is present. A push without one
                // sends no remote_id key at all, rather than a null.
                registrationId.MatchSome(id => Parameters.Add(RemoteIdParamName, id));
                // share_service_name is written last in the base overload, after the optional
                // remote_id.
                Parameters.Add(ShareServiceName, tokenType.ToString());
            }
        }

        /// <summary>
        /// This and the other single-instance events hold no per-call data, so one instance built
        /// at type initialization is published each time.
        /// </summary>
        public class RecommendToFriendsRequested : LogEvent
        {
            /// <summary>
            /// A single shared instance is published every time. Its Parameters dictionary is
            /// reused across publishes, so anything that adds to it would leak into every later
            /// event.
            /// </summary>
            private static readonly RecommendToFriendsRequested Instance = new RecommendToFriendsRequested();

            /// <summary>
            /// The empty constructor leaves Parameters empty; the shared instance depends on it
            /// staying that way.
            /// </summary>
            private RecommendToFriendsRequested() : base("recommend_to_friends_requested")
            {
            }


            /// <summary>
            /// No object is built here; every call hands the same instance to the hub.
            /// </summary>
            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(Instance);
            }
        }

        public class ShareReferralUrlViaOtherApps : LogEvent
        {
            /// <summary>
            /// Same shared-instance pattern: the same object and dictionary reach the hub on every
            /// call.
            /// </summary>
            private static readonly ShareReferralUrlViaOtherApps Instance = new ShareReferralUrlViaOtherApps();

            /// <summary>
            /// Parameterless like the other shared-instance events.
            /// </summary>
            private ShareReferralUrlViaOtherApps() : base("share_referral_url_via_other_apps")
            {
            }


            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(Instance);
            }
        }

        public class CopyToClipboardRequested : LogEvent
        {
            /// <summary>
            /// Same shared-instance pattern: the same object and dictionary reach the hub on every
            /// call.
            /// </summary>
            private static readonly CopyToClipboardRequested Instance = new CopyToClipboardRequested();

            /// <summary>
            /// Same shared-instance shape, so Parameters is empty on every publish.
            /// </summary>
            private CopyToClipboardRequested() : base("copy_to_clipboard_requested")
            {
            }


            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(Instance);
            }
        }

        /// <summary>
        /// Adds the chosen share target to the publication keys.
        /// </summary>
        public class PublicationShared : PublicationLogEvent
        {
            private PublicationShared(string title, string author, long remoteId, string shareServiceName)
                : base("publication_shared", title, author, remoteId)
            {
                // The share service name reuses the share_service_name key, which PushReceived
                // also uses for the token type.
                Parameters.Add(ShareServiceName, shareServiceName);
            }

            public static void Publish(string title, string author, long remoteId, string shareServiceName)
            {
                EventsHub.Publish<LogEvent>(new PublicationShared(title, author, remoteId, shareServiceName));
            }
        }

        public class VoiceOverActivatedInViewer : LogEvent
        {
            /// <summary>
            /// Same shared-instance pattern: the same object and dictionary reach the hub on every
            /// call.
            /// </summary>
            private static readonly VoiceOverActivatedInViewer Instance = new VoiceOverActivatedInViewer();
            /// <summary>
            /// Built once for the static Instance and never again.
            /// </summary>
            private VoiceOverActivatedInViewer() : base("voice_over_activated_in_viewer")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(Instance);
            }
        }

        public class BluetoothDeviceConnected : LogEvent
        {
            /// <summary>
            /// The device name goes under name, the address under value, and all four inputs are
            /// also folded into description.
            /// </summary>
            private BluetoothDeviceConnected(string name, string address, string kind, bool isCar)
                : base("bluetooth_device_connected")
            {
                Parameters.Add(NameParamName, name);
                Parameters.Add(ValueParamName, address);
                // description combines the fields as "name|address|kind|isCar: True". Null name,
                // address or kind become empty segments, and a '|' inside a field makes the result
                // ambiguous to split.
                Parameters.Add(DescriptionParamName, $"{name}|{address}|{kind}|isCar: {isCar}");
            }

            /// <summary>
            /// No input is null checked here, so a null name or address is stored as a null value
            /// under its own key.
            /// </summary>
            public static void Publish(string name, string address, string kind, bool isCar)
            {
                EventsHub.Publish<LogEvent>(new BluetoothDeviceConnected(name, address, kind, isCar));
            }
        }

        public class OpfLanguagesRead : LogEvent
        {
            /// <summary>
            /// Takes any sequence of language strings; the sequence is enumerated once, while the
            /// string is built.
            /// </summary>
            private OpfLanguagesRead(IEnumerable<string> languages) : base("opf_languages_read")
            {
                // The null check has to come before the join, because string.Join and Select would
                // otherwise fail with a less specific exception while the event is being built.
                if (languages == null)
                    throw new ArgumentNullException(nameof(languages));

                // Each language is wrapped in double quotes and the list is wrapped in brackets,
                // so ["en","pl"] becomes "[\"en\",\"pl\"]". Quotes or commas inside a language are
                // not escaped, and an empty sequence yields "[]".
                var joined = string.Join(",", languages.Select(x => $"\"{x}\""));
                // The bracketed string is the only parameter, so a reader gets the list as text
                // and must parse it.
                Parameters.Add(ValueParamName, $"[{joined}]");
            }

            public static void Publish(IEnumerable<string> languages)
            {
                EventsHub.Publish<LogEvent>(new OpfLanguagesRead(languages));
            }
        }


        /// <summary>
        /// Logs only that the car interface connected, with no parameters.
        /// </summary>
        public class CarInterfaceConnected : LogEvent
        {
            private CarInterfaceConnected() : base("car_interface_connected")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new CarInterfaceConnected());
            }
        }

        /// <summary>
        /// The car variant of opening a publication carries the same three publication keys as
        /// PublicationOpenRequested.
        /// </summary>
        public class CarPublicationOpenRequested : PublicationLogEvent
        {
            private CarPublicationOpenRequested(string title, string author, long remoteId)
                : base("car_publication_open_requested", title, author, remoteId)
            {
            }

            public static void Publish(string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new CarPublicationOpenRequested(title, author, remoteId));
            }
        }

        public class RestorePackageStarted : LogEvent
        {
            /// <summary>
            /// The view type is a caller string with no null check, stored under view_type.
            /// </summary>
            private RestorePackageStarted(string viewType) : base("restore_package_started")
            {
                Parameters.Add(ViewTypeParamName, viewType);
            }

            public static void Publish(string viewType)
            {
                EventsHub.Publish<LogEvent>(new RestorePackageStarted(viewType));
            }
        }

        public class BuyPackageStarted : LogEvent
        {
            /// <summary>
            /// Buying and restoring a package use the same single view_type key and differ only in
            /// event name.
            /// </summary>
            private BuyPackageStarted(string viewType) : base("buy_package_started")
            {
                Parameters.Add(ViewTypeParamName, viewType);
            }

            public static void Publish(string viewType)
            {
                EventsHub.Publish<LogEvent>(new BuyPackageStarted(viewType));
            }
        }


        public class BuyPackageLoginInterrupted : LogEvent
        {
            /// <summary>
            /// Carries no parameters, not even the view type the purchase started from.
            /// </summary>
            private BuyPackageLoginInterrupted() : base("buy_package_login_interrupted")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new BuyPackageLoginInterrupted());
            }
        }

        public class ReviewViewOpened : LogEvent
        {
            /// <summary>
            /// Unlike PublicationLogEvent, this class writes view_type first and then the
            /// publication fields by hand, so each of these review and share events has its own
            /// copy of that code.
            /// </summary>
            private ReviewViewOpened(string viewType, string title, string author, long remoteId)
                : base("review_view_opened")
            {
                // view_type is written first, then title, author and remote_id, the same three
                // keys PublicationLogEvent writes.
                Parameters.Add(ViewTypeParamName, viewType);
                Parameters.Add(TitleParamName, title);
                Parameters.Add(AuthorParamName, author);
                Parameters.Add(RemoteIdParamName, remoteId);
            }

            public static void Publish(string viewType, string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new ReviewViewOpened(viewType, title, author, remoteId));
            }
        }

        public class ReviewStored : LogEvent
        {
            /// <summary>
            /// Same four keys and order as ReviewViewOpened.
            /// </summary>
            private ReviewStored(string viewType, string title, string author, long remoteId)
                : base("review_stored")
            {
                Parameters.Add(ViewTypeParamName, viewType);
                Parameters.Add(TitleParamName, title);
                Parameters.Add(AuthorParamName, author);
                Parameters.Add(RemoteIdParamName, remoteId);
            }

            public static void Publish(string viewType, string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new ReviewStored(viewType, title, author, remoteId));
            }
        }

        public class ReviewSkipped : LogEvent
        {
            /// <summary>
            /// Same four keys and order as ReviewViewOpened.
            /// </summary>
            private ReviewSkipped(string viewType, string title, string author, long remoteId)
                : base("review_skipped")
            {
                Parameters.Add(ViewTypeParamName, viewType);
                Parameters.Add(TitleParamName, title);
                Parameters.Add(AuthorParamName, author);
                Parameters.Add(RemoteIdParamName, remoteId);
            }

            public static void Publish(string viewType, string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new ReviewSkipped(viewType, title, author, remoteId));
            }
        }

        public class ShareViewOpened : LogEvent
        {
            /// <summary>
            /// The share view events reuse the review events' four keys and order.
            /// </summary>
            private ShareViewOpened(string viewType, string title, string author, long remoteId)
                : base("share_view_opened")
            {
                Parameters.Add(ViewTypeParamName, viewType);
                Parameters.Add(TitleParamName, title);
                Parameters.Add(AuthorParamName, author);
                Parameters.Add(RemoteIdParamName, remoteId);
            }

            public static void Publish(string viewType, string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new ShareViewOpened(viewType, title, author, remoteId));
            }
        }

        public class ShareViewClosed : LogEvent
        {
            /// <summary>
            /// Same four keys and order as ShareViewOpened.
            /// </summary>
            private ShareViewClosed(string viewType, string title, string author, long remoteId)
                : base("share_view_closed")
            {
                Parameters.Add(ViewTypeParamName, viewType);
                Parameters.Add(TitleParamName, title);
                Parameters.Add(AuthorParamName, author);
                Parameters.Add(RemoteIdParamName, remoteId);
            }

            public static void Publish(string viewType, string title, string author, long remoteId)
            {
                EventsHub.Publish<LogEvent>(new ShareViewClosed(viewType, title, author, remoteId));
            }
        }

        public class ShelfFiltersChanged : LogEvent
        {
            /// <summary>
            /// The constructor and Publish both take the new value first, so callers must pass new
            /// before old.
            /// </summary>
            private ShelfFiltersChanged(ShelfFilterKind newValue, ShelfFilterKind oldValue)
                : base("shelf_filters_changed")
            {
                // Both filter values are sent as enum names, with new_value added first.
                Parameters.Add(NewValueParamName, newValue.ToString());
                Parameters.Add(OldValueParamName, oldValue.ToString());
            }

            public static void Publish(ShelfFilterKind newValue, ShelfFilterKind oldValue)
            {
                EventsHub.Publish<LogEvent>(new ShelfFiltersChanged(newValue, oldValue));
            }
        }

        public class ShelfSortOrderChanged : LogEvent
        {
            /// <summary>
            /// Same new-then-old order and enum-name encoding as ShelfFiltersChanged.
            /// </summary>
            private ShelfSortOrderChanged(ShelfSortOrder newValue, ShelfSortOrder oldValue)
                : base("shelf_sort_order_changed")
            {
                Parameters.Add(NewValueParamName, newValue.ToString());
                Parameters.Add(OldValueParamName, oldValue.ToString());
            }

            public static void Publish(ShelfSortOrder newValue, ShelfSortOrder oldValue)
            {
                EventsHub.Publish<LogEvent>(new ShelfSortOrderChanged(newValue, oldValue));
            }
        }

        public class ShelfFilterChipTapped : LogEvent
        {
            /// <summary>
            /// For example, an empty option stores new_value "Remove All", while a filled one
            /// stores the kind's enum name.
            /// </summary>
            private ShelfFilterChipTapped(Optional.Option<ShelfFilterKind> newValue)
                : base("shelf_filter_chip_tapped")
            {
                // An empty option means every chip was cleared, and it is logged as the literal
                // "Remove All". A filter kind whose ToString is also "Remove All" could not be
                // told apart from this case.
                Parameters.Add(NewValueParamName, newValue.Map(k => k.ToString()).ValueOr("Remove All"));
            }

            public static void Publish(Optional.Option<ShelfFilterKind> newValue)
            {
                EventsHub.Publish<LogEvent>(new ShelfFilterChipTapped(newValue));
            }
        }

        public class AirPlayViewOpened : LogEvent
        {
            /// <summary>
            /// Logs only that the view opened, with no parameters.
            /// </summary>
            private AirPlayViewOpened() : base("airplay_view_opened")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new AirPlayViewOpened());
            }
        }

        public class BluetoothRalmetraDialogResult : LogEvent
        {
            /// <summary>
            /// For example, accepting the dialog stores the bool true under value.
            /// </summary>
            private BluetoothRalmetraDialogResult(bool userAcceptedRalmetraDialog) : base("bluetooth_ralmetra_dialog_result")
            {
                // The raw bool is stored, not a string. Compare KindleSyncEnabledChangeRequested,
                // which sends the same kind of flag as text.
                Parameters.Add(ValueParamName, userAcceptedRalmetraDialog);
            }

            public static void Publish(bool userAcceptedRalmetraDialog)
            {
                EventsHub.Publish<LogEvent>(new BluetoothRalmetraDialogResult(userAcceptedRalmetraDialog));
            }
        }

        public class BluetoothSystemDialogResult : LogEvent
        {
            /// <summary>
            /// The system dialog result is stored as a raw bool, like the in-app dialog result
            /// above.
            /// </summary>
            private BluetoothSystemDialogResult(bool userAcceptedSystemDialog) : base("bluetooth_system_dialog_result")
            {
                Parameters.Add(ValueParamName, userAcceptedSystemDialog);
            }

            public static void Publish(bool userAcceptedSystemDialog)
            {
                EventsHub.Publish<LogEvent>(new BluetoothSystemDialogResult(userAcceptedSystemDialog));
            }
        }

        public class BluetoothMissingPermission : LogEvent
        {
            /// <summary>
            /// The permission status is stored under value as the caller's string, unchecked.
            /// </summary>
            private BluetoothMissingPermission(string permissionStatus) : base("bluetooth_missing_permission")
            {
                Parameters.Add(ValueParamName, permissionStatus);
            }

            public static void Publish(string permissionStatus)
            {
                EventsHub.Publish<LogEvent>(new BluetoothMissingPermission(permissionStatus));
            }
        }

        public class LectorUpdateDialogResult : LogEvent
        {
            /// <summary>
            /// The dialog answer is stored as a raw bool under value.
            /// </summary>
            private LectorUpdateDialogResult(bool userUpdatedToLector) : base("lector_update_dialog_result")
            {
                Parameters.Add(ValueParamName, userUpdatedToLector);
            }

            public static void Publish(bool userUpdatedToLector)
            {
                EventsHub.Publish<LogEvent>(new LectorUpdateDialogResult(userUpdatedToLector));
            }
        }

        public class ManualLectorUpdate : LogEvent
        {
            /// <summary>
            /// Carries no parameters.
            /// </summary>
            private ManualLectorUpdate() : base("manual_lector_update")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new ManualLectorUpdate());
            }
        }

        public class ManualRateAppDialogResult : LogEvent
        {
            /// <summary>
            /// The rate app result is an unchecked caller string under value.
            /// </summary>
            private ManualRateAppDialogResult(string rateAppResult) : base("manual_rate_app_dialog_result")
            {
                Parameters.Add(ValueParamName, rateAppResult);
            }

            public static void Publish(string rateAppResult)
            {
                EventsHub.Publish<LogEvent>(new ManualRateAppDialogResult(rateAppResult));
            }
        }

        public class AutoRateAppDialogResult : LogEvent
        {
            /// <summary>
            /// Same single value key as the manual variant; only the event name tells automatic
            /// prompts from manual ones.
            /// </summary>
            private AutoRateAppDialogResult(string rateAppResult) : base("auto_rate_app_dialog_result")
            {
                Parameters.Add(ValueParamName, rateAppResult);
            }

            public static void Publish(string rateAppResult)
            {
                EventsHub.Publish<LogEvent>(new AutoRateAppDialogResult(rateAppResult));
            }
        }

        /// <summary>
        /// Base class for the viewer orientation events. Subclasses supply only the event name.
        /// </summary>
        public abstract class ViewerOrientationEvent : LogEvent
        {
            /// <summary>
            /// These four strings are the only values this class ever writes; callers pass bools,
            /// never the text.
            /// </summary>
            private const string SmartphoneDeviceType = "smartphone";
            private const string TabletDeviceType = "tablet";
            private const string PortraitOrientation = "portrait";
            private const string LandscapeOrientation = "landscape";

            protected ViewerOrientationEvent(string name, bool isTablet, bool isPortrait) : base(name)
            {
                // Both values are fixed strings: device_idiom is "tablet" or "smartphone", and
                // orientation is "portrait" or "landscape". The receiving side should expect only
                // these four values.
                Parameters.Add(DeviceIdiomParamName, isTablet ? TabletDeviceType : SmartphoneDeviceType);
                // For example, isTablet false and isPortrait true give device_idiom "smartphone"
                // and orientation "portrait".
                Parameters.Add(OrientationParamName, isPortrait ? PortraitOrientation : LandscapeOrientation);
            }
        }

        public class ViewerInitialOrientation : ViewerOrientationEvent
        {
            /// <summary>
            /// The initial and changed orientation events send the same two keys; only the event
            /// name tells them apart.
            /// </summary>
            private ViewerInitialOrientation(bool isTablet, bool isPortrait) : base("viewer_initial_orientation", isTablet, isPortrait)
            {
            }

            public static void Publish(bool isTablet, bool isPortrait)
            {
                EventsHub.Publish<LogEvent>(new ViewerInitialOrientation(isTablet, isPortrait));
            }
        }

        public class ViewerOrientationChanged : ViewerOrientationEvent
        {
            /// <summary>
            /// Uses the same key mapping as ViewerInitialOrientation.
            /// </summary>
            private ViewerOrientationChanged(bool isTablet, bool isPortrait) : base("viewer_orientation_changed", isTablet, isPortrait)
            {
            }

            public static void Publish(bool isTablet, bool isPortrait)
            {
                EventsHub.Publish<LogEvent>(new ViewerOrientationChanged(isTablet, isPortrait));
            }
        }

        public class VoiceCommandSearchStarted : LogEvent
        {
            /// <summary>
            /// The spoken query text is stored under value, unchecked.
            /// </summary>
            private VoiceCommandSearchStarted(string query) : base("voice_command_search_started")
            {
                Parameters.Add(ValueParamName, query);
            }

            public static void Publish(string query)
            {
                EventsHub.Publish<LogEvent>(new VoiceCommandSearchStarted(query));
            }
        }

        public class ChosenBookFormat : LogEvent
        {
            /// <summary>
            /// value is written before remote_id here, and remote_id is a boxed long.
            /// </summary>
            private ChosenBookFormat(long remoteId, PresentationMode mode) : base("chosen_book_format")
            {
                // The PresentationMode enum is stored boxed, not as a string.
                Parameters.Add(ValueParamName, mode);
                Parameters.Add(RemoteIdParamName, remoteId);
            }

            public static void Publish(long remoteId, PresentationMode mode)
            {
                EventsHub.Publish<LogEvent>(new ChosenBookFormat(remoteId, mode));
            }
        }

        public class OperatorChooseViewOpened : LogEvent
        {
            /// <summary>
            /// Carries no parameters.
            /// </summary>
            private OperatorChooseViewOpened() : base("operator_choose_view_opened")
            {
            }

            public static void Publish()
            {
                EventsHub.Publish<LogEvent>(new OperatorChooseViewOpened());
            }
        }

        public class KindleConfigureViewActionClicked : LogEvent
        {
            private KindleConfigureViewActionClicked(string screenTitle, string buttonText) : base("kindle_configure_view_action_clicked")
            {
                // Both texts are required. A null title or button text throws before publishing.
                if (screenTitle == null)
                    throw new ArgumentNullException(nameof(screenTitle));
                // screenTitle is checked first, so when both are null the exception names
                // screenTitle.
                if (buttonText == null)
                    throw new ArgumentNullException(nameof(buttonText));

                // The screen title goes under title and the button text under description.
                Parameters.Add(TitleParamName, screenTitle);
                Parameters.Add(DescriptionParamName, buttonText);
            }

            public static void Publish(string screenTitle, string buttonText)
            {
                EventsHub.Publish<LogEvent>(new KindleConfigureViewActionClicked(screenTitle, buttonText));
            }
        }

        public class KindleConfigureViewCloseClicked : LogEvent
        {
            /// <summary>
            /// A screen kind string is the only parameter.
            /// </summary>
            private KindleConfigureViewCloseClicked(string screenKind) : base("kindle_configure_view_close_clicked")
            {
                // The screen kind is required and is stored under view_type.
                if (screenKind == null)
                    throw new ArgumentNullException(nameof(screenKind));

                Parameters.Add(ViewTypeParamName, screenKind);
            }

            public static void Publish(string screenKind)
            {
                EventsHub.Publish<LogEvent>(new KindleConfigureViewCloseClicked(screenKind));
            }
        }

        public class KindleSyncEnabledChangeRequested : LogEvent
        {
            private KindleSyncEnabledChangeRequested(bool kindleSyncEnabled) : base("kindle_sync_enabled_change_requested")
            {
                // The flag is sent as bool.ToString(), that is "True" or "False", while the other
                // boolean events store the raw bool under value.
                Parameters.Add(ValueParamName, kindleSyncEnabled.ToString());
            }

            /// <summary>
            /// The argument is named newValue, but it is stored under value, not new_value.
            /// </summary>
            public static void Publish(bool newValue)
            {
                EventsHub.Publish<LogEvent>(new KindleSyncEnabledChangeRequested(newValue));
            }
        }

        public class KindleDeviceAttachedDialogResult : LogEvent
        {
            /// <summary>
            /// Only non-null results are accepted; an empty string still passes.
            /// </summary>
            private KindleDeviceAttachedDialogResult(string dialogResult) : base("kindle_device_attached_dialog_result")
            {
                // The dialog result is required. A null value throws before publishing.
                if (dialogResult == null)
                    throw new ArgumentNullException(nameof(dialogResult));

                Parameters.Add(ValueParamName, dialogResult);
            }

            public static void Publish(string dialogResult)
            {
                EventsHub.Publish<LogEvent>(new KindleDeviceAttachedDialogResult(dialogResult));
            }
        }

        public class KindleShelfFiltersChanged : LogEvent
        {
            /// <summary>
            /// Like ShelfFiltersChanged, both the constructor and Publish take the new value before
            /// the old one.
            /// </summary>
            private KindleShelfFiltersChanged(KindleShelfFilterKind newValue, KindleShelfFilterKind oldValue)
                : base("kindle_shelf_filters_changed")
            {
                // Both Kindle filter values are sent as enum names, the same way as
                // ShelfFiltersChanged.
                Parameters.Add(NewValueParamName, newValue.ToString());
                Parameters.Add(OldValueParamName, oldValue.ToString());
            }

            public static void Publish(KindleShelfFilterKind newValue, KindleShelfFilterKind oldValue)
            {
                EventsHub.Publish<LogEvent>(new KindleShelfFiltersChanged(newValue, oldValue));
            }
        }

        public class KindleShelfFilterChipTapped : LogEvent
        {
            private KindleShelfFilterChipTapped(Optional.Option<KindleShelfFilterKind> newValue)
                : base("kindle_shelf_filter_chip_tapped")
            {
                // For example, an empty option stores "Remove All", and a filled one stores the
                // kind's enum name.
                Parameters.Add(NewValueParamName, newValue.Map(k => k.ToString()).ValueOr("Remove All"));
            }

            /// <summary>
            /// The option is passed through unchanged; the "Remove All" mapping happens in the
            /// constructor.
            /// </summary>
            public static void Publish(Optional.Option<KindleShelfFilterKind> newValue)
            {
                EventsHub.Publish<LogEvent>(new KindleShelfFilterChipTapped(newValue));
            }
        }
    }
}
