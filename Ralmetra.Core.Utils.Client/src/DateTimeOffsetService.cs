namespace Ralmetra.Core.Utils.Client;

using System;

/// <summary>
/// The device clock, in local time and in UTC (the domain's DateTimeOffsetProvider reads it
/// through the container).
/// </summary>
public sealed class DateTimeOffsetService : IDateTimeOffsetService
{
    public static readonly DateTimeOffsetService Instance = new();

    private DateTimeOffsetService()
    {
    }

    public DateTimeOffset Now => DateTimeOffset.Now;

    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
