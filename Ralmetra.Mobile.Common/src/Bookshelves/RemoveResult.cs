/*
 * Outcome of removing one book: separate flags for the ebook and audiobook parts, plus an error
 * message.
 */
namespace Ralmetra.Mobile.Common.Bookshelves
{
    public class RemoveResult
    {
        public bool WasEbookRemoved
        {
            get;
            set;
        }

        public bool WasAudiobokRemoved
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }
    }
}
