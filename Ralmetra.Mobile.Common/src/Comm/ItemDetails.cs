using System;

namespace Ralmetra.Mobile.Common.Comm
{
    /// <summary>
    /// The audio details of a catalogue item that the item details web client fetches: the length
    /// of the audiobook, its lector and the address of its sample.
    /// </summary>
    public class ItemDetails
    {
        public TimeSpan AudioDuration { get; set; }

        public string AudioLectorName { get; set; }

        public string AudioSampleUrl { get; set; }
    }
}
