/*
 * Sale channels as bit flags, so a request can combine several.
 */
using System;

namespace Ralmetra.Core.Api3.AvailableFormats
{
    [Flags]
    public enum SaleChannels
    {
        Retail = 0x0001,
        Unlimited = 0x0002,
        LibraryUnlimited = 0x0004
    }
}
