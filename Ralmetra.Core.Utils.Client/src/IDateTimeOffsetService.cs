/*
 * Supplies the current local and UTC time as DateTimeOffset values.
 */
namespace Ralmetra.Core.Utils.Client;

using System;

public interface IDateTimeOffsetService
{
    DateTimeOffset Now { get; }

    DateTimeOffset UtcNow { get; }
}
