/*
 * Minimal auto-serialized packet whose single string property MyString travels as item id 0.
 */
using System;

namespace Ralmetra.Core.Comm.Packets
{
    internal class SamplePacket : AutoSerializedPacket
    {
        public SamplePacket() : base() { }

        protected override Type PropertyList
        {
            get { return typeof(Props); }
        }

        public enum Props : int
        {
            MyString = 0,
        }

        public string MyString { get; set; }
    }
}
