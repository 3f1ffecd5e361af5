using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Utils.Book
{
    public interface IBookReviewInvitation {
        /// <summary>
        /// Informuje czy aktualnie otwarta ksiażka byla juz w programie
        /// tzn czy posiada stan danych innych niz startowe.
        ///
        /// Kiedy jest TRUE to po zamknieciu ebooka dzialnie poniżej sie nie wykona
        /// </summary>
        bool BookWasOpen { get; set; }

        void ShowBookRateInvitation(VersionInfo ver);
    };

    /// <summary>
    /// Lets callers check whether a context is destroyed before they touch it.
    /// </summary>
    public interface IDestroyAwareContext {
        bool IsDestroyed { get; }
    }
}
