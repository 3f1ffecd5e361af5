using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Utils.Client;

namespace Ralmetra.Kindle.Common.Events
{
    public static class BooksSelectionViewEvents
    {
        /// <summary>A book in a books grid was clicked.</summary>
        public sealed class BookClicked
        {
            private BookClicked(IReadOnlyBookViewModel book) => Book = book;

            public IReadOnlyBookViewModel Book { get; }

            public static void Publish(IReadOnlyBookViewModel book) => EventsHub.Publish(new BookClicked(book));
        }
    }
}
