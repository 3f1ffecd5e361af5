/*
 * Holds text-to-speech settings: voice, speed, locale and sex, plus character counters and limits;
 * SpeechLectorName is read-only, while every other member can be set.
 */
namespace Ralmetra.Reader.Db.Configuration
{
    public interface ITTSSettings
    {
        string SpeechVoice { get; set; }

        int SpeechSpeed { get; set; }

        int SpeechUsedChars { get; set; }

        long SpeechTotalChars { get; set; }

        int SpeechCharsLimit { get; set; }

        int SpeechBuffer { get; set; }

        int SpeechMaxChars { get; set; }

        string SpeechLocale { get; set; }

        string SpeechLectorName { get; }

        string SpeechSex { get; set; }
    }
}
