using System;
using System.Collections.Generic;

namespace UsurperRemake.Systems;

/// <summary>What was decided about one presented host key, and what the refusal screen needs.</summary>
sealed record HostKeyCheck(string Host, int Port, HostKeyVerdict Verdict, string KeyType,
    string Fingerprint, string ExpectedKeyType, string ExpectedFingerprint, string KnownHostsPath)
{
    /// <summary>
    /// FirstUse counts as trusted even when its known_hosts line could not be written.
    /// RefusedOfficial and RefusedChanged are outside this set.
    /// </summary>
    public bool Trusted => Verdict is HostKeyVerdict.Pinned or HostKeyVerdict.Known or HostKeyVerdict.FirstUse;
    public string Entry => OnlineKnownHosts.EntryName(Host, Port);
}

/// <summary>Raised when a connection is stopped because its host key was refused.</summary>
sealed class HostKeyRefusedException : Exception
{
    internal HostKeyCheck Check { get; }

    internal HostKeyRefusedException(HostKeyCheck check)
        : base($"Host key refused for {check.Host}:{check.Port}")
        => Check = check;
}

/// <summary>
/// The interrogation at the gate. Which host key counts as the game's, and
/// how every non-game key is remembered in a file the player can delete.
/// </summary>
sealed class OnlineHostKeyPolicy
{
    /// <summary>The game's own host; only these keys are pins.</summary>
    internal string OfficialHost { get; }
    internal int OfficialPort { get; }
    /// <summary>Key type -> SHA-256 line (ssh-keygen form).</summary>
    internal IReadOnlyDictionary<string, string> Pins { get; }
    /// <summary>The file that remembers every other gate.</summary>
    internal string KnownHostsPath { get; }

    internal OnlineHostKeyPolicy(string officialHost, int officialPort,
        IReadOnlyDictionary<string, string> pins, string knownHostsPath)
    {
        OfficialHost = officialHost;
        OfficialPort = officialPort;
        Pins = pins;
        KnownHostsPath = knownHostsPath;
    }

    internal static OnlineHostKeyPolicy ForGame() => new(
        OfficialHostKeys.Host, OfficialHostKeys.Port,
        OfficialHostKeys.ByType, OnlineKnownHosts.DefaultPath);

    /// <summary>
    /// The host is compared trimmed and case-insensitive, but the port must be equal. The official
    /// host on any other port goes through known_hosts like any server.
    /// </summary>
    internal bool IsOfficial(string host, int port)
        => port == OfficialPort && OnlineLoginStore.NormalizeHost(host) == OnlineLoginStore.NormalizeHost(OfficialHost);

    /// <summary>
    /// Decide a presented host key. An unreadable known_hosts is treated as
    /// FirstUse (the key is shown, the line cannot be written).
    /// </summary>
    internal HostKeyCheck Check(string host, int port, byte[] hostKeyBlob)
    {
        string type = HostKeyFingerprint.KeyType(hostKeyBlob);
        string sha256 = HostKeyFingerprint.Sha256(hostKeyBlob);
        // The check carries the normalised host, so Entry and the log lines spell it as the
        // known_hosts entry does.
        string normalizedHost = OnlineLoginStore.NormalizeHost(host);

        // The official host never reads or writes the known_hosts file. Deleting a line there
        // cannot turn a pin mismatch into a first use.
        if (IsOfficial(host, port))
        {
            // A key type with no pin leaves expected null. The official host offering an unpinned
            // type is then refused; there is no fallback to the known_hosts record.
            Pins.TryGetValue(type, out string expected);
            if (expected != null && string.Equals(expected, sha256, StringComparison.Ordinal))
                return new HostKeyCheck(normalizedHost, port, HostKeyVerdict.Pinned, type, sha256, type, expected, KnownHostsPath);
            Refused(normalizedHost, port, type, sha256, expected == null ? null : type, expected);
            return new HostKeyCheck(normalizedHost, port, HostKeyVerdict.RefusedOfficial,
                type, sha256, expected == null ? null : type, expected, KnownHostsPath);
        }

        (string Type, string Sha256)? recorded = OnlineKnownHosts.Find(KnownHostsPath, host, port);
        if (recorded == null)
        {
            // A failed write only loses the record. The key is still accepted for this connection
            // and is checked as a first use again next time.
            if (OnlineKnownHosts.Add(KnownHostsPath, host, port, type, sha256))
                DebugLogger.Instance.LogInfo("ONLINE_PLAY",
                    $"Host key remembered for {normalizedHost}:{port}: {type} {sha256}");
            return new HostKeyCheck(normalizedHost, port, HostKeyVerdict.FirstUse,
                type, sha256, null, null, KnownHostsPath);
        }

        // Type and fingerprint must both match. A server that now offers another key type is
        // RefusedChanged, just like a new key of the recorded type.
        if (recorded.Value.Type == type && recorded.Value.Sha256 == sha256)
            return new HostKeyCheck(normalizedHost, port, HostKeyVerdict.Known,
                type, sha256, type, sha256, KnownHostsPath);

        Refused(normalizedHost, port, type, sha256, recorded.Value.Type, recorded.Value.Sha256);
        return new HostKeyCheck(normalizedHost, port, HostKeyVerdict.RefusedChanged,
            type, sha256, recorded.Value.Type, recorded.Value.Sha256, KnownHostsPath);
    }

    private static void Refused(string host, int port, string type, string fingerprint,
        string expectedType, string expected)
        => DebugLogger.Instance.LogWarning("ONLINE_PLAY",
            $"Host key refused for {host}:{port}: offered {type} {fingerprint}, expected {expectedType ?? "none"} {expected ?? "none"}");

    /// <summary>The words the refusal screen shows, whatever path asked.</summary>
    internal static List<string> RefusalLines(HostKeyCheck check, string lang = null)
    {
        var lines = new List<string>();
        // An official refusal shows no remembered key and no file path, because editing
        // known_hosts would not change a pinned verdict.
        if (check.Verdict == HostKeyVerdict.RefusedOfficial)
        {
            lines.Add(L("online.hostkey_official_1"));
            lines.Add(L("online.hostkey_official_2"));
            lines.Add(L("online.hostkey_official_3"));
            lines.Add(L("online.hostkey_offered"));
            lines.Add("    " + check.KeyType + " " + check.Fingerprint);
            return lines;
        }
        lines.Add(L("online.hostkey_changed_1"));
        lines.Add(L("online.hostkey_changed_2"));
        lines.Add(L("online.hostkey_remembered"));
        lines.Add("    " + check.ExpectedKeyType + " " + check.ExpectedFingerprint);
        lines.Add(L("online.hostkey_offered"));
        lines.Add("    " + check.KeyType + " " + check.Fingerprint);
        lines.Add(L("online.hostkey_changed_3"));
        lines.Add("    " + check.KnownHostsPath);
        lines.Add(L("online.hostkey_changed_4"));
        lines.Add("    " + check.Entry);
        return lines;
        // With lang given, the lines come out in that language rather than the current one.
        string L(string key) => lang != null ? Loc.GetIn(lang, key) : Loc.Get(key);
    }
}
