namespace Ralmetra.Core.Audio.Pronunciation
{
    /// <summary>
    /// Converts words to their phonetic counterparts
    /// </summary>
    public interface IPhoneticTranslator
    {
        /// <summary>
        /// The implementation shown returns null for unknown words and throws on null input.
        /// </summary>
        string GetTranslation(string word);
        /// <summary>
        /// Null or whitespace input is returned unchanged.
        /// </summary>
        string TranslatePhrase(string phrase);
    }
}
