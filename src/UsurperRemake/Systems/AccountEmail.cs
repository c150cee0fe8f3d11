namespace UsurperRemake.Systems;

/// <summary>The one rule for what an account email IS: trim, lowercase, no
/// internal whitespace or control characters, exactly one "@" with non-empty
/// local and domain parts.</summary>
public static class AccountEmail
{
    /// <summary>The longest address accepted.</summary>
    public const int MaxLength = 254;

    /// <summary>The canonical form, or null when the input is not a usable
    /// email. Null covers blank, over-length, whitespace inside the address
    /// and anything other than exactly one "@".</summary>
    public static string? Normalize(string? input)
    {
        if (input == null)
            return null;
        string normalized = input.Trim().ToLowerInvariant();
        if (normalized.Length == 0 || normalized.Length > MaxLength)
            return null;
        // Trim has already run, so any whitespace found here is inside the address.
        foreach (char c in normalized)
            if (char.IsControl(c) || char.IsWhiteSpace(c))
                return null;
        int at = normalized.IndexOf('@');
        // This rejects an empty local part, a second "@" and an empty domain: "@b", "a@b@c" and
        // "a@" all give null.
        if (at <= 0 || at != normalized.LastIndexOf('@') || at == normalized.Length - 1)
            return null;
        return normalized;
    }

    /// <summary>PII-minimal display form, e.g. "a***@e***.com". A value without a
    /// usable "@" prints as "***", never raw.</summary>
    public static string Mask(string? address)
    {
        if (string.IsNullOrEmpty(address))
            return "";
        int at = address.IndexOf('@');
        if (at <= 0 || at == address.Length - 1)
            return "***";
        string domain = address[(at + 1)..];
        int dot = domain.LastIndexOf('.');
        string tld = dot > 0 ? domain[dot..] : "";
        if (tld.Length > 10)
            tld = tld[..10];
        return $"{address[0]}***@{domain[0]}***{tld}";
    }
}
