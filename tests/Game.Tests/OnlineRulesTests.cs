/*
 * Pins the small rule helpers behind online play. It covers email normalising and masking, the
 * token login line format, the client's token reply with expiry, trust-on-first-use host keys and
 * the time-limited mail switch. Each helper is called directly, with no game session. The mail
 * tests replace MailSwitch's clock and restore it in a finally block.
 */
using System.Text;
using Microsoft.Data.Sqlite;
using UsurperRemake.Server;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class OnlineRulesTests
{
    [Theory]
    [InlineData("  Ann@Example.COM ", "ann@example.com")]
    [InlineData("a b@c.d", null)]
    [InlineData("@b", null)]
    [InlineData("a@b@c", null)]
    [InlineData("a@", null)]
    public void AccountEmailNormalizes(string input, string? expected)
        => Assert.Equal(expected, AccountEmail.Normalize(input));

    [Fact]
    public void AccountEmailMasks()
    {
        // Keeps the first letter of the local part and of the domain label plus the final suffix.
        // Input with no @ masks to "***".
        Assert.Equal("a***@e***.com", AccountEmail.Mask("ann@example.com"));
        Assert.Equal("***", AccountEmail.Mask("nobody"));
    }

    [Fact]
    public void TokenLoginLineRoundTrips()
    {
        var (selector, verifier, raw) = LoginTokenProtocol.NewToken();
        // The combined "selector.verifier" token is formatted with the connection type and client
        // version, then parsed back field by field.
        string line = LoginTokenProtocol.FormatTokenLogin(selector + "." + verifier, "TCP", "1.2");
        Assert.True(LoginTokenProtocol.TryParseTokenLogin(line, out var sel, out var ver, out var type, out var version));
        Assert.Equal((selector, verifier, "TCP", "1.2"), (sel, ver, type, version));
        // DecodeVerifier turns the verifier text back into the raw bytes NewToken returned.
        Assert.Equal(raw, LoginTokenProtocol.DecodeVerifier(ver));

        // Parsing is strict: an upper-cased selector is rejected, and so is a double space before
        // the type.
        Assert.False(LoginTokenProtocol.TryParseTokenLogin("AUTH:TOKEN1 " + selector.ToUpperInvariant() + "." + verifier + " TCP", out _, out _, out _, out _));
        Assert.False(LoginTokenProtocol.TryParseTokenLogin("AUTH:TOKEN1 " + selector + "." + verifier + "  TCP", out _, out _, out _, out _));
        // Label drops the ';' and '=' of "web;v=2".
        Assert.Equal("webv2", LoginTokenProtocol.Label("web;v=2"));
    }

    [Fact]
    public void ClientReadsTheTokenLineWithItsExpiry()
    {
        var (selector, verifier, _) = LoginTokenProtocol.NewToken();
        // The reply reads TOKEN:<token>:<unix seconds>, so 3600 expires one hour after the epoch
        // in UTC. Without the expiry part the line is rejected.
        Assert.True(OnlineAuthFlow.TryParseTokenLine($"TOKEN:{selector}.{verifier}:3600", out var token, out var expires));
        Assert.Equal(selector + "." + verifier, token);
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(3600).UtcDateTime, expires);
        Assert.False(OnlineAuthFlow.TryParseTokenLine($"TOKEN:{selector}.{verifier}", out _, out _));
    }

    /// <summary>
    /// Builds a key blob: a 4-byte big-endian length of which only the low byte is set, the ASCII
    /// type name, then 32 copies of fill. Different fills give different keys of one type.
    /// </summary>
    private static byte[] KeyBlob(string type, byte fill)
    {
        var name = Encoding.ASCII.GetBytes(type);
        return new byte[] { 0, 0, 0, (byte)name.Length }.Concat(name).Concat(Enumerable.Repeat(fill, 32)).ToArray();
    }

    [Fact]
    public void KnownHostsTrustOnFirstUseAndRefuseAChangedKey()
    {
        // A fresh random folder, so the known-hosts file starts absent.
        var path = Path.Combine(TestSupport.DataDir, Guid.NewGuid().ToString("N"), "known.txt");
        var policy = new OnlineHostKeyPolicy(OfficialHostKeys.Host, OfficialHostKeys.Port, OfficialHostKeys.ByType, path);

        // The first sight of a host is trusted and stored as its key type and SHA-256 fingerprint.
        Assert.Equal(HostKeyVerdict.FirstUse, policy.Check("127.0.0.1", 2222, KeyBlob("ssh-ed25519", 1)).Verdict);
        Assert.Equal(("ssh-ed25519", HostKeyFingerprint.Sha256(KeyBlob("ssh-ed25519", 1))), OnlineKnownHosts.Find(path, "127.0.0.1", 2222));
        Assert.Equal(HostKeyVerdict.Known, policy.Check("127.0.0.1", 2222, KeyBlob("ssh-ed25519", 1)).Verdict);

        // Same host with a different key body: refused, not trusted, and the refusal text names
        // the file, indented four spaces.
        var changed = policy.Check("127.0.0.1", 2222, KeyBlob("ssh-ed25519", 2));
        Assert.Equal(HostKeyVerdict.RefusedChanged, changed.Verdict);
        Assert.False(changed.Trusted);
        Assert.Contains("    " + path, OnlineHostKeyPolicy.RefusalLines(changed));

        // The official host is only ever checked against its pins, never remembered.
        var official = policy.Check(OfficialHostKeys.Host, OfficialHostKeys.Port, KeyBlob("ssh-ed25519", 3));
        // A key not among the official pins is refused outright.
        Assert.Equal(HostKeyVerdict.RefusedOfficial, official.Verdict);
        Assert.Null(OnlineKnownHosts.Find(path, OfficialHostKeys.Host, OfficialHostKeys.Port));
    }

    [Fact]
    public void MailSwitchIsOnOnlyForAFreshExactOne()
    {
        // A fixed UTC noon stands in for the clock so the age checks are exact.
        var now = new DateTime(2026, 12, 14, 12, 0, 0, DateTimeKind.Utc);
        MailSwitch.UtcNow = () => now;
        try
        {
            // Only the exact value "1" counts. A stamp 5 minutes old is on, 10 minutes old is off
            // and a trailing space is off. A stamp 30 seconds ahead in ISO form with Z is on, 2
            // minutes ahead is off.
            Assert.True(MailSwitch.IsOn("1", "2026-12-14 11:55:00"));
            Assert.False(MailSwitch.IsOn("1", "2026-12-14 11:50:00"));
            Assert.False(MailSwitch.IsOn("1 ", "2026-12-14 11:55:00"));
            Assert.True(MailSwitch.IsOn("1", "2026-12-14T12:00:30Z"));
            Assert.False(MailSwitch.IsOn("1", "2026-12-14 12:02:00"));

            var db = Path.Combine(TestSupport.DataDir, Guid.NewGuid().ToString("N") + ".db");
            var backend = new SqlSaveBackend(db);
            // A new database has no mail_enabled row, so the switch is off.
            Assert.False(MailSwitch.IsOn(backend));
            using (var connection = new SqliteConnection("Data Source=" + db))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // Writes the row straight into world_state with a stamp two minutes old, inside
                // the window.
                command.CommandText = "INSERT INTO world_state (key, value, updated_at) VALUES ('mail_enabled', '1', '2026-12-14 11:58:00')";
                command.ExecuteNonQuery();
            }
            Assert.True(MailSwitch.IsOn(backend));
        }
        finally { MailSwitch.UtcNow = () => DateTime.UtcNow; }
    }
}
