using System.Globalization;
using System.Text.RegularExpressions;

namespace UsurperRemake.Systems;

/// <summary>
/// The public origin of the browser web client — one admin-settable world_state row
/// that the SERVER (never the browser) reads to build notification-mail links and
/// the "forgot" URL it returns. MailSwitch's sibling.
///
///   - the row MISSING, BLANK or MALFORMED resolves to the default site, never an
///     empty or wrong one;
///   - the row must be HTTP(S) with a host (an IPv4 literal counts) and an optional
///     port, nothing else: no path, no query, no userinfo, no fragment, no
///     whitespace/control chars, and no trailing slash.
/// </summary>
public static class MailSite
{
    public const string Key = "mail_site";

    /// <summary>The default site origin.</summary>
    public const string Default = "https://webclient.example";

    // Host: one-or-more lowercase labels of letters/digits/hyphens (no leading,
    // trailing or doubled dot) OR a plain IPv4 quad. Optional :port.
    private static readonly Regex Rule = new(
        @"^https?://[a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?(?:\.[a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?)*(?::[0-9]{1,5})?\z",
        RegexOptions.CultureInvariant);

    internal const int MaxLength = 300;

    /// <summary>The normalised origin for a well-formed value, lowercased; else null.</summary>
    public static string? Accept(string? raw)
    {
        if (raw == null)
            return null;
        string value = raw.Trim();
        if (value.Length == 0 || value.Length > MaxLength)
            return null;
        // Non-ASCII is rejected before lowercasing, so no character can be case-mapped into an
        // ASCII letter that the regex would then accept.
        foreach (char c in value)
            if (c < 0x20 || c > 0x7e) // control chars and non-ASCII: no IDN guessing
                return null;
        value = value.ToLowerInvariant();
        if (!Rule.IsMatch(value))
            return null;

        // The optional ":port" must land in range (the regex only caps the digit count).
        int colon = value.LastIndexOf(':');
        // The scheme's colon sits at index 4 or 5, so only a port colon can lie past index 6. The
        // regex allows any five digits, so ":70000" and ":0" are rejected here.
        if (colon > "https:".Length &&
            (!int.TryParse(value.AsSpan(colon + 1), NumberStyles.None,
                    CultureInfo.InvariantCulture, out int port) || port < 1 || port > 65535))
            return null;
        // The value is trimmed, lowercase and has no trailing slash, so appending a path such as
        // the forgot page gives exactly one slash.
        return value;
    }

    /// <summary>Missing/blank/malformed → the default.</summary>
    public static string Resolve(string? raw) => Accept(raw) ?? Default;

    /// <summary>The runtime read. A missing backend or row resolves to the default —
    /// a notification must degrade to a link that works, never to none.</summary>
    public static string Read(SqlSaveBackend? db) => Resolve(db?.ReadWorldStateText(Key));

    /// <summary>The browser reset page the relay's <c>url</c> field points at.</summary>
    public static string ForgotUrl(string site) => site + "/account/forgot";
}
