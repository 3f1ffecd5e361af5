/*
 * Hint kinds numbered from 0 in declaration order, so SwitchToTts, the last member, is 10;
 * appending new members keeps the earlier values.
 */
namespace Ralmetra.Controls.OnBoarding;

public enum OnBoardingKind
{
    SearchBar,
    SwitchToAudiobook,
    BookPosition,
    LeftText,
    ViewerSettings,
    ShareOption,
    PlayerLeftToPlay,
    RatePublication,
    Filters,
    OpenInCatalogue,
    SwitchToTts
}
