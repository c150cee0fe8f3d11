/*
 * Builds an SSH host key's SHA256 fingerprint as unpadded base64 behind a "SHA256:" prefix, and
 * reads the key type name that opens the key blob as a length-prefixed string.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UsurperRemake.Systems
{
    internal static class HostKeyFingerprint
    {
        internal static string Sha256(byte[] blob) =>
            "SHA256:" + Convert.ToBase64String(SHA256.HashData(blob)).TrimEnd('=');

        internal static string KeyType(byte[] blob)
        {
            if (blob is null || blob.Length < 4) return "unknown";
            // The first four bytes are a big-endian length; for example, bytes 00 00 00 0B give
            // 11.
            uint length = ((uint)blob[0] << 24) | ((uint)blob[1] << 16) | ((uint)blob[2] << 8) | blob[3];
            if (length == 0 || length > 64 || length > blob.Length - 4) return "unknown";
            // Characters other than ASCII letters, digits, '-', '@', '.' and '_' are dropped.
            string value = new(Encoding.ASCII.GetString(blob, 4, (int)length)
                .Where(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '@' or '.' or '_').ToArray());
            return value.Length == 0 ? "unknown" : value;
        }
    }
}
