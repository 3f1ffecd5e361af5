namespace Ralmetra.Player;

/// <summary>
/// One step of the sleep timer: whether it counts, how many seconds it has counted, and the time
/// left until playback stops (the whole time once it stopped).
/// </summary>
public sealed record SleepModeNotification(SleepModeStatus Status, int TimesCounted, TimeSpan LeftTime)
{
    public static SleepModeNotification CountingInProgress(int timesCounted, TimeSpan leftTime) =>
        new SleepModeNotification(SleepModeStatus.InProgress, timesCounted, leftTime);

    public static SleepModeNotification CountingStopped(int timesCounted, TimeSpan leftTime) =>
        new SleepModeNotification(SleepModeStatus.Stopped, timesCounted, leftTime);
}
