/*
 * Two internal result enums for online authentication and host key checks.
 */
namespace UsurperRemake.Systems;

internal enum OnlineAuthOutcome
{
    Authenticated,
    Quit,
    Failed,
}

internal enum HostKeyVerdict
{
    Pinned,
    Known,
    FirstUse,
    RefusedOfficial,
    RefusedChanged,
}
