using JetBrains.Annotations;
using Optional;

namespace Ralmetra.Kindle.Db.DataAccess
{
    /// <summary>
    /// Klasa mozliwe jest uzyskanie dostepu do klucza
    /// szyfrowania bazy
    /// </summary>
    public interface IKindleKeyProvider
    {
        /// <summary>
        /// Umożliwia pobranie klucza używanego przy szyfrowaniu bazy.
        /// Jeśli klucz nie został wygenerowany zwraca None.
        /// </summary>
        /// <param name="reportRead">
        /// informuje czy operacja jest wykonywana w kontekście odtwarzania klucza
        /// </param>
        Option<byte[]> ProvideKey(bool reportRead = false);

        /// <summary>
        /// Umożliwia wygenerowanie nowego klucza
        /// </summary>
        [NotNull]
        byte[] GenerateNewKey();
    }
}
