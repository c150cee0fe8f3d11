namespace UsurperRemake.Systems;

/// <summary>What a telemetry upload got back.</summary>
internal sealed class TelemetryReply
{
}
