namespace Ralmetra.Core.Audio.Pronunciation
{
    public interface IPhoneticTranslator
    {
        /// <summary>
        /// Tries the get phonetization of a word.
        /// </summary>
        /// <param name="word">Word to phoneticize</param>
        /// <returns>Phonetization or null if it was not found</returns>
        string GetTranslation(string word);

        /// <summary>
        /// Returns null, empty or whitespace-only input unchanged.
        /// </summary>
        string TranslatePhrase(string phrase);
    }
}
