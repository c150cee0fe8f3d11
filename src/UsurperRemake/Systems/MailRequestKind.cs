/*
 * Holds three string tags for mail requests; as consts they are compiled into callers.
 */
using System.Text.Json;

namespace UsurperRemake.Systems;

public static class MailRequestKind
{
    public const string Reset = "reset";
    public const string Verify = "verify";
    public const string RemoveNotice = "remove_notice";
}
