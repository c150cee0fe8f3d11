using System.Globalization;

namespace UsurperRemake.Systems;

/// <summary>
/// The fail-CLOSED read of the mail switch. Broadcast email to real players only
/// sends when the world_state row says "1" AND was verified recently — so a
/// script that stops re-verifying can only ever make the switch turn itself OFF.
/// </summary>
public static class MailSwitch
{
    /// <summary>How long a green verification stays trusted.</summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromMinutes(10);

    /// <summary>How far in the FUTURE (verifier vs game-server clocks) a stamp
    /// may be and still count.</summary>
    public static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(1);

    /// <summary>The single shared clock. Tests substitute it.</summary>
    internal static Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

    public const string Key = "mail_enabled";

    /// <summary>True only for an EXACT "1" with a parseable stamp younger than
    /// <see cref="MaxAge"/> (and not implausibly in the future).</summary>
    public static bool IsOn(string? value, string? updatedAt)
    {
        // The comparison is exact with no trimming, so "1 ", "true" and null all read as OFF.
        if (value != "1")
            return false;
        if (!TryParseUtc(updatedAt, out DateTime stamped))
            return false;
        TimeSpan age = UtcNow() - stamped;
        // A stamp counts while it is under ten minutes old and under one minute ahead, and both
        // bounds are strict. A stamp exactly ten minutes old is OFF. A stamp 30 seconds ahead
        // gives an age of -30s, which is still ON.
        return age < MaxAge && age > -ClockSkew;
    }

    /// <summary>Reads the switch through the backend. A missing backend or a
    /// missing row is OFF — never a false green.</summary>
    public static bool IsOn(SqlSaveBackend? db)
    {
        if (db == null)
            return false;
        (string Value, string UpdatedAt)? row = db.ReadMailSwitchRow();
        return row != null && IsOn(row.Value.Value, row.Value.UpdatedAt);
    }

    /// <summary>
    /// Parses a UTC stamp in one of a fixed set of exact formats
    /// (<c>yyyy-MM-dd HH:mm:ss</c>, optionally with fractional seconds, or the
    /// ISO "T" forms). Whitespace is trimmed BEFORE parsing; any other form,
    /// such as one carrying an offset, is rejected.
    /// </summary>
    internal static bool TryParseUtc(string? text, out DateTime utc)
    {
        utc = default;
        if (string.IsNullOrWhiteSpace(text))
            return false;
        // AssumeUniversal with AdjustToUniversal reads a zoneless stamp as UTC and returns a UTC
        // Kind, which matches the UtcNow it is subtracted from.
        return DateTime.TryParseExact(
            text.Trim(),
            new[]
            {
                "yyyy-MM-dd HH:mm:ss",
                "yyyy-MM-dd HH:mm:ss.FFFFFFF",
                "yyyy-MM-ddTHH:mm:ss",
                "yyyy-MM-ddTHH:mm:ss.FFFFFFFZ",
                "yyyy-MM-ddTHH:mm:ssZ",
            },
            CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out utc);
    }
}
