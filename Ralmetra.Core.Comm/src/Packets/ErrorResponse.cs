/*
 * Represents an error reply whose error code is stored in the packet Type field and written as the
 * plain packet header.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Exceptions;
using System.Security.Cryptography;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets
{
    public class ErrorResponse : Packet
    {
        public Int16 Reason { get { return Type; } set { Type = value; } }
        public Errors Error { get { return (Errors)Reason; } }

        public ErrorResponse() : base() { }

        public ErrorResponse(Errors reason) : this() { Reason = (short)reason; }

        public ErrorResponse(int ver) : base(ver) { }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);

            // Flushes so the header leaves the writer's buffer at once.
            writer.Flush();
        }

    }
}
