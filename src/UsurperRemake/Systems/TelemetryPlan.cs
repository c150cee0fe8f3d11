/*
 * Declares telemetry source codes fixed at 1 to 4, and an internal sender that takes a byte body
 * and asynchronously returns a TelemetryReply.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Security;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using Microsoft.Data.Sqlite;

namespace UsurperRemake.Systems;

public enum TelemetrySource
{
    Single = 1,
    Steam = 2,
    BbsDoor = 3,
    Server = 4,
}

internal interface ITelemetrySender
{
    Task<TelemetryReply> SendAsync(byte[] body);
}
