/*
 * Holds the official server's host and port and one pinned fingerprint per key type, in the same
 * "SHA256:" form that HostKeyFingerprint.Sha256 produces.
 */
using System;
using System.Collections.Generic;

namespace UsurperRemake.Systems
{
    /// <summary>
    /// Pinned SHA256 host key fingerprints of the official server, one per key type.
    /// </summary>
    internal static class OfficialHostKeys
    {
        internal const string Host = "game.host.example";
        internal const int Port = 4000;

        internal const string Ed25519 = "SHA256:WSDcsAljcssdVzgocPuc7BfF3ei370TOVlYsy2Q2l9s";
        internal const string Ecdsa = "SHA256:W1zNGJgPxWKyItXLSm2vQYH5tV5IT5O/QKbSXczzW28";
        internal const string Rsa = "SHA256:J3X2VcqzItS0d2CmKpHQ5/OQTWIzyW9qFPlj6wq174s";

        /// <summary>
        /// Keys use the type names KeyType reads from a blob; ordinal comparison means case must
        /// match exactly, and "unknown" or any unlisted type has no entry.
        /// </summary>
        internal static readonly IReadOnlyDictionary<string, string> ByType =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["ssh-ed25519"] = Ed25519,
                ["ecdsa-sha2-nistp256"] = Ecdsa,
                ["ssh-rsa"] = Rsa,
            };
    }
}
