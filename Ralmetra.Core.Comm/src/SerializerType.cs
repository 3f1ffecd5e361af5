/*
 * Numbers serializer kinds from 1, so the zero default matches none; two aliases reuse JSON and
 * BINARY.
 */
using Ralmetra.Core.Comm.Packets;

namespace Ralmetra.Core.Comm
{
    public enum SerializerType
    {
        BINARY = 1,
        BINARY_COMPATIBLE = 2,
        PLAIN = 3,
        WCF = 4,
        JSON = 5,

        NetDataContractJson = JSON,
        OPTIMIZED = BINARY
    }    
}
