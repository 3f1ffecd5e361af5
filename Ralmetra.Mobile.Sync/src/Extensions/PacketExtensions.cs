/*
 * Formats a failed request for logging and decides which error responses are worth logging. The
 * request is written as indented JSON through a resolver given the password property names. Login
 * requests that carry stats also list their reading sessions.
 */
using System.Text;
using Ralmetra.Core.Comm.Packets;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Stats;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class PacketExtensions
{
    private const int LogInitialSize = 512;
    
    /// <summary>
    /// Property names given to IgnorePropertiesResolver when the request is serialized for the log.
    /// </summary>
    private static readonly IEnumerable<string> IgnoredProperties = new List<string>
    {
        "Password",
        "CurrentAccountPassword",
        "TargetAccountPassword",
    };

    /// <summary>
    /// Packet types for which ShouldLogMessage returns false even when the packet is an error.
    /// </summary>
    private static readonly IEnumerable<int> IgnoredErrors = new List<int>
    {
        133,
        295,
        5013,
        5001,
        305,
        265,
        257
    };

    public static string ToLogMessage(this Packet requestPacket, Optional.Option<string> requestId, short responsePacketType)
    {
        if (requestPacket is null)
        {
            throw new ArgumentNullException(nameof(requestPacket));
        }

        var sb = new StringBuilder("---------------------------------------", LogInitialSize).AppendLine();
        // AppendLine ends the label's line, so the error name starts the next line. A value with
        // no Errors member prints as its number.
        sb.AppendLine("Response error type: ").Append(((Core.Comm.Enums.Errors)responsePacketType).ToString());
        sb.AppendLine("---------------------------------------");
        sb.AppendLine("Last request: ").Append(requestPacket.GetType().ToString());
        requestId.MatchSome(id => sb.AppendLine($"{nameof(requestId)}: {id}"));
        sb.AppendLine(JsonConvert.SerializeObject(requestPacket,
            Formatting.Indented,
            new JsonSerializerSettings
            {
                ContractResolver = new IgnorePropertiesResolver(IgnoredProperties)
            }));
        // Each stats session is serialized and followed by its single sessions.
        if (requestPacket is LoginRequest { StatsCount: > 0 } loginRequest)
        {
            foreach (var session in loginRequest.GetSessions())
            {
                sb.AppendLine($"ReadingSession:{JsonConvert.SerializeObject(session, Formatting.Indented)}");
                sb.AppendLine($"SingleReadSessions:{JsonConvert.SerializeObject(session.GetSessions(), Formatting.Indented)}");
            }
        }

        sb.AppendLine("---------------------------------------");

        return sb.ToString();
    }

    /// <summary>
    /// True only for error packets whose type is not in IgnoredErrors.
    /// </summary>
    public static bool ShouldLogMessage(this Packet packet)
    {
        if (packet is null)
        {
            throw new ArgumentNullException(nameof(packet));
        }

        if (!packet.IsError)
        {
            return false;
        }

        if (IgnoredErrors.Contains(packet.Type))
        {
            return false;
        }

        return true;
    }

    
}
