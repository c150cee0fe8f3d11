/*
 * Lists the nine outcomes an internal telemetry upload attempt can report.
 */
namespace UsurperRemake.Systems;

internal enum TelemetryUploadOutcome
{
    NothingQueued,
    NotAllowed,
    TooSoon,
    Busy,
    Sent,
    Dropped,
    Kept,
    Stopped,
    Failed,
}
