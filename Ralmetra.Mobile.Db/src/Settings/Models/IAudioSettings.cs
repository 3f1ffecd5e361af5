using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.LegacyDB.Models.Settings;
using Realms;
using System.ComponentModel;
using System;

namespace Ralmetra.Mobile.Db.Settings.Models
{
    /// <summary>
    /// The stored AudioSettings read and changed through its methods; each change runs in a write transaction.
    /// </summary>
    public interface IAudioSettings : IConfigItem, INotifyPropertyChanged
    {
        int Id { get; }

        float PlaybackSpeed { get; }

        int SkipTimeForward { get; }

        int SkipTimeBack { get; }

        int TimeToSleepValue { get; }

        TimeSpan TimeToSleep { get; }

        int PositionDisplayModeValue { get; }

        AudioPositionDisplayMode PositionDisplayMode { get; }

        void TogglePositionDisplayMode();

        bool AutomaticCarView { get; }

        void UpdateAutomaticCarView(bool state);

        void UpdatePlaybackSpeed(float speed);

        void UpdateJumpBackwardTime(int interval);

        void UpdateJumpForwardTime(int interval);

        void UpdateTimeToSleep(TimeSpan newValue);

        int PreferredViewValue { get; }

        PreferredPlayerView PreferredView { get; }

        void UpdatePreferredView(PreferredPlayerView preferredView);

        bool InformAboutTts { get; }

        void UpdateInformAboutTts(bool state);
    }
}
