using System.Security.Cryptography;
using System.Text;

namespace UsurperRemake.Server;

/// <summary>
/// Shared definition of the server's optional remember-me login-token extension.
/// </summary>
internal static class LoginTokenProtocol
{
    public const string CapsLine = "AUTH:CAPS";          // client -> server
    public const string CapsReply = "CAPS:token=1";       // server -> client
    public const string TokenLoginPrefix = "AUTH:TOKEN1 "; // client -> server login line: AUTH:TOKEN1 selector.verifier type[ version]
    public const string TokenReplyPrefix = "TOKEN:";        // server -> client: selector.verifier
    public const string TokenReplyNone = "TOKEN:-";
    public const string OkLine = "OK";
    public const string ErrPrefix = "ERR:";
    public const string TokenRefusedPrefix = "ERR:[token=refused] ";
    public const string RequestParam = "token";

    public const int SelectorBytes = 16;   // 128-bit, issued as 32 lowercase hex chars
    public const int VerifierBytes = 32;   // 256-bit base64url
    public const int SelectorLength = 32;
    public const int VerifierLength = 43;   // base64url of 32 bytes, unpadded
    public const int MaxTypeLength = 32;
    public const int MaxVersionLength = 32;

    public static string ErrLine(string message) => ErrPrefix + message;
    public static string TokenRefusedLine(string message) => TokenRefusedPrefix + message;

    public static bool IsTokenLoginLine(string line) =>
        line is not null && line.StartsWith(TokenLoginPrefix, StringComparison.Ordinal)
        && line.IndexOf(':', TokenLoginPrefix.Length) < 0;

    public static string FormatTokenLogin(string token, string connectionType, string? clientVersion)
        => string.IsNullOrEmpty(clientVersion)
            ? TokenLoginPrefix + token + " " + connectionType
            : $"{TokenLoginPrefix}{token} {connectionType} {clientVersion}";

    public static bool TryParseTokenLogin(string line, out string selector, out string verifier, out string connectionType, out string? clientVersion)
    {
        // Outputs are set first so every false return leaves them empty or null.
        selector = verifier = connectionType = "";
        clientVersion = null;
        if (!IsTokenLoginLine(line)) return false;

        // Split keeps empty fields, so a doubled space yields an empty type, which IsTypeText
        // rejects.
        var fields = line[TokenLoginPrefix.Length..].Split(' ');
        if (fields.Length is < 2 or > 3) return false;

        if (!TrySplitToken(fields[0], out selector, out verifier)) return false;
        if (!IsTypeText(fields[1])) return false;
        connectionType = fields[1];

        if (fields.Length == 3)
        {
            if (!IsVersionText(fields[2])) return false;
            // A trailing space gives an empty third field, which is treated the same as an omitted
            // version.
            clientVersion = fields[2].Length == 0 ? null : fields[2];
        }
        return true;
    }

    public static bool TrySplitToken(string? token, out string selector, out string verifier)
    {
        verifier = selector = "";
        if (token is null) return false;
        int dot = token.IndexOf('.');
        if (dot < 0) return false;

        string sel = token[..dot];
        string ver = token[(dot + 1)..];
        // A valid token is exactly 76 characters: 32 hex, a dot, and 43 verifier characters.
        if (sel.Length != SelectorLength || ver.Length != VerifierLength) return false;

        // Lowercase hex only — the issued form — so a token has exactly one spelling.
        foreach (char c in sel)
            if (!((c is >= '0' and <= '9') || (c is >= 'a' and <= 'f'))) return false;
        foreach (char c in ver)
            if (!IsBase64UrlChar(c)) return false;

        // The verifier must decode to exactly 32 raw bytes.
        if (DecodeVerifier(ver) is null) return false;

        selector = sel;
        verifier = ver;
        return true;
    }

    static bool IsBase64UrlChar(char c) =>
        (c is >= 'A' and <= 'Z') || (c is >= 'a' and <= 'z') || (c is >= '0' and <= '9') || c == '-' || c == '_';

    static bool IsTypeText(string s)
    {
        if (s.Length is < 1 or > MaxTypeLength) return false;
        foreach (char c in s)
            if (!((c is >= '0' and <= '9') || (c is >= 'A' and <= 'Z') || (c is >= 'a' and <= 'z') || c == '_' || c == '=' || c == ';' || c == '.' || c == '-')) return false;
        return true;
    }

    static bool IsVersionText(string s)
    {
        if (s.Length > MaxVersionLength) return false;
        foreach (char c in s)
            if (!((c is >= '0' and <= '9') || (c is >= 'A' and <= 'Z') || (c is >= 'a' and <= 'z') || c == '_' || c == '.' || c == '-')) return false;
        return true;
    }

    /// <summary>Generates a fresh selector and its raw 32-byte verifier.</summary>
    public static (string selector, string verifier, byte[] raw) NewToken()
    {
        // ToHexString emits uppercase; lowering it matches the lowercase-only check in
        // TrySplitToken.
        var selector = Convert.ToHexString(RandomNumberGenerator.GetBytes(SelectorBytes)).ToLowerInvariant();
        var raw = RandomNumberGenerator.GetBytes(VerifierBytes);
        return (selector, EncodeVerifier(raw), raw);
    }

    public static string EncodeVerifier(byte[] raw) =>
        Convert.ToBase64String(raw).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>Decodes a verifier to its 32 raw bytes, or returns null if it is malformed.</summary>
    public static byte[]? DecodeVerifier(string verifier)
    {
        if (verifier is null || verifier.Length != VerifierLength) return null;
        // Restoring the single '=' makes 44 characters, a whole number of base64 blocks, which
        // decode to 32 bytes.
        string padded = verifier.Replace('-', '+').Replace('_', '/') + "=";
        var buf = new byte[VerifierBytes + 2];
        if (!Convert.TryFromBase64String(padded, buf, out int written) || written != VerifierBytes) return null;
        var raw = new byte[VerifierBytes];
        Array.Copy(buf, raw, VerifierBytes);
        return raw;
    }

    /// <summary>
    /// The digest is 32 bytes, so this result is always 44 base64 characters.
    /// </summary>
    public static string HashVerifier(byte[] raw) => Convert.ToBase64String(SHA256.HashData(raw));

    /// <summary>
    /// Base64 SHA-256 of the stored password hash.
    /// </summary>
    public static string PasswordStamp(string passwordHash) =>
        Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(passwordHash ?? "")));

    /// <summary>
    /// The connectionType a client transmits, reduced to the token label [A-Za-z0-9_-]{1,16},
    /// or "unknown" when nothing usable remains.
    /// </summary>
    public static string Label(string connectionType)
    {
        var sb = new StringBuilder();
        foreach (char c in connectionType ?? "")
        {
            // The cap is 16 characters. Disallowed characters are dropped and do not count toward
            // it, so "web;v=2" becomes "webv2".
            if (sb.Length >= 16) break;
            if ((c is >= '0' and <= '9') || (c is >= 'A' and <= 'Z') || (c is >= 'a' and <= 'z') || c == '_' || c == '-')
                sb.Append(c);
        }
        return sb.Length == 0 ? "unknown" : sb.ToString();
    }
}
