using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UsurperRemake.Server;

namespace UsurperRemake.Systems;

/// <summary>
/// One remembered login for one game host. Identity is (server, port):
/// the same name on two hosts are two entries that never meet.
/// </summary>
sealed class OnlineLoginEntry
{
    public string Server { get; set; } = "";
    public int Port { get; set; }
    public string Username { get; set; } = "";
    public string? Token { get; set; }
    public DateTime? ExpiresUtc { get; set; }

    public bool HasUsableToken(DateTime nowUtc)
        => !string.IsNullOrEmpty(Token)
        && ExpiresUtc?.ToUniversalTime() is var exp && exp > nowUtc
        && LoginTokenProtocol.TrySplitToken(Token, out _, out _); // a token we cannot split is no token
}

/// <summary>The saved file: many logins, a never-ask flag, and no other per-login state.</summary>
sealed class OnlineLoginFile
{
    /// <summary>
    /// A file without Version still deserializes with 2, because the initializer sets the value.
    /// </summary>
    public int Version { get; set; } = 2;
    public bool NeverAskToSave { get; set; }
    public List<OnlineLoginEntry> Logins { get; set; } = new();
}

/// <summary>
/// A login read out of the old single-record file, password and all, for
/// the one-time migration. Disk access stays in this file.
/// </summary>
sealed class LegacyOnlineLogin
{
    public string Server { get; init; } = "";
    public int Port { get; init; }
    public string Username { get; init; } = "";
    public string Password { get; init; } = "";
    public bool NeverAskToSave { get; init; }

    public bool IsFor(string server, int port)
        => OnlineLoginStore.NormalizeHost(Server) == OnlineLoginStore.NormalizeHost(server) && Port == port;
}

/// <summary>
/// Where the remembered login lives. In door mode every answer is "absent":
/// the host's DOOR32.SYS name must never read this player's files, and a door
/// that cannot remember still works (it asks, as doors always have).
/// </summary>
static class OnlineLoginStore
{
    internal const string FileName = "online_login.json";
    internal const string LegacyFileName = "online_credentials.json";
    internal const int MaxEntries = 8;

    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    /// <summary>Test seam: the whole store's directory (default: UserDataPaths).</summary>
    internal static Func<string>? DirectoryOverride;
    /// <summary>Test seam: the old location. Default: the executable's folder.</summary>
    internal static Func<string>? LegacyDirectoryOverride;

    internal static string DirectoryPath => DirectoryOverride?.Invoke() ?? UserDataPaths.Get();
    internal static string FilePath => Path.Combine(DirectoryPath, FileName);
    internal static string LegacyPath => Path.Combine(LegacyDirectoryOverride?.Invoke() ?? AppContext.BaseDirectory, LegacyFileName);

    /// <summary>Test seam: default is the real door-mode check.</summary>
    internal static Func<bool> DoorModeCheck = () => BBS.DoorMode.IsInDoorMode;
    /// <summary>
    /// Evaluated on every call, so a test can swap DoorModeCheck at any time.
    /// </summary>
    internal static bool Refused => DoorModeCheck();

    /// <summary>The host, case-insensitive, as logins are looked up; port stays a number, never in a hash.</summary>
    internal static string NormalizeHost(string? server) => (server ?? "").Trim().ToLowerInvariant();

    /// <summary>
    /// The file as it is, never the aggregate account record: Load,
    /// load-modify-save, Save. A missing file is not an error.
    /// </summary>
    public static OnlineLoginFile Load()
    {
        // In door mode the store reads as empty, and every write path below also returns before
        // touching disk.
        if (Refused)
            return new OnlineLoginFile();
        string path = FilePath;
        try
        {
            if (!File.Exists(path))
                return new OnlineLoginFile();
            var file = JsonSerializer.Deserialize<OnlineLoginFile>(File.ReadAllText(path)) ?? new OnlineLoginFile();
            // A null Logins list and entries without a server are dropped, so Find and Upsert
            // never meet a null.
            file.Logins = file.Logins?.Where(e => e != null && !string.IsNullOrEmpty(e.Server)).ToList() ?? new List<OnlineLoginEntry>();
            return file;
        }
        catch (Exception ex)
        {
            DebugLogger.Instance.LogWarning("ONLINE_PLAY", $"Could not read {path} ({ex.GetType().Name})");
            return new OnlineLoginFile();
        }
    }

    /// <summary>
    /// Write a new file fully formed, then move it over the old: a
    /// disconnect or power loss mid-write leaves the previous file intact.
    /// </summary>
    public static bool Save(OnlineLoginFile file)
    {
        if (Refused)
            return false;
        string path = FilePath;
        // one-of-a-kind temp name: two local characters saving at once must
        // not share -- and corrupt -- one .tmp
        string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(file, Indented);
            var options = new FileStreamOptions
            {
                Mode = FileMode.CreateNew, Access = FileAccess.Write, Share = FileShare.None
            };
            // Owner-only permissions at creation, so the saved token is never readable by others,
            // even briefly.
            if (!OperatingSystem.IsWindows())
                options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
            using (var stream = new FileStream(temp, options))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush(flushToDisk: true);
            }
            // The rename replaces the old file in one step. A reader sees the whole old file or
            // the whole new one.
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception ex)
        {
            try { if (File.Exists(temp)) File.Delete(temp); } catch { }
            DebugLogger.Instance.LogWarning("ONLINE_PLAY", $"Could not write {path} ({ex.GetType().Name})");
            return false;
        }
    }

    public static OnlineLoginEntry? Find(string server, int port) => Find(Load(), server, port);
    public static OnlineLoginEntry? Find(OnlineLoginFile file, string server, int port)
    {
        string host = NormalizeHost(server);
        return file.Logins.FirstOrDefault(e => NormalizeHost(e.Server) == host && e.Port == port);
    }

    /// <summary>
    /// One host's entry, created if absent, moved to the front: load-modify-save.
    /// </summary>
    private static void Upsert(string server, int port, Action<OnlineLoginEntry> apply)
    {
        if (Refused)
            return;
        var file = Load();
        // The server is stored normalised, so the saved value and later NormalizeHost comparisons agree.
        var entry = Find(file, server, port) ?? new OnlineLoginEntry { Server = NormalizeHost(server), Port = port };
        // Removal is by reference. The entry came from Find on this same list, and a freshly made
        // one is simply not present.
        file.Logins.Remove(entry); // most recently used first, and never two of one key
        entry.Server = NormalizeHost(server);
        entry.Port = port;
        apply(entry);
        file.Logins.Insert(0, entry);
        // Example: eight entries plus a new host gives nine after the insert, and the last, least
        // recently used one is dropped. Moving an existing entry to the front never grows the
        // count.
        if (file.Logins.Count > MaxEntries)
            file.Logins.RemoveRange(MaxEntries, file.Logins.Count - MaxEntries);
        Save(file);
    }

    /// <summary>One host's name and token; the other hosts are untouched.</summary>
    public static void SetToken(string server, int port, string username, string token, DateTime expiresUtc)
        => Upsert(server, port, e =>
        {
            e.Username = username;
            e.Token = token;
            // Stored as UTC. An Unspecified input is taken as local time before conversion.
            e.ExpiresUtc = expiresUtc.ToUniversalTime();
        });

    /// <summary>remember username only: this host's token is spent, the others keep theirs.</summary>
    public static void SetUsername(string server, int port, string username)
        => Upsert(server, port, e => { e.Username = username; e.Token = null; e.ExpiresUtc = null; });

    /// <summary>Forget this host's token (rejected, or the server lost the account).</summary>
    public static void ClearToken(string server, int port)
    {
        if (Refused)
            return;
        var file = Load();
        var entry = Find(file, server, port);
        // A missing entry is not created, and nothing is saved when nothing changes.
        if (entry == null || entry.Token == null)
            return; // nothing here to spend
        entry.Token = null;
        entry.ExpiresUtc = null;
        Save(file);
    }

    /// <summary>'Never ask to save' flips once and stays.</summary>
    public static void SetNeverAsk()
    {
        if (Refused)
            return;
        var file = Load();
        // Already set: the file is not rewritten.
        if (file.NeverAskToSave)
            return;
        file.NeverAskToSave = true;
        Save(file);
    }

    /// <summary>
    /// The previous single-record file, read out: server, port, name,
    /// never ask, password. Null when there is none (or none worth
    /// migrating; then the old file is erased here). When a login is
    /// returned the old file is left in place -- the reader decides
    /// afterwards with <see cref="EraseLegacy"/>, so a crash between the two
    /// only means the migration is redone on the next boot.
    /// </summary>
    public static LegacyOnlineLogin? PrepareLegacy()
    {
        if (Refused)
            return null;
        string path = LegacyPath;
        if (!File.Exists(path))
            return null;

        LegacyFile? old = null;
        try { old = JsonSerializer.Deserialize<LegacyFile>(File.ReadAllText(path)); }
        catch (Exception ex) { DebugLogger.Instance.LogWarning("ONLINE_PLAY", $"Could not read {path} ({ex.GetType().Name})"); }
        // Unreadable JSON or a literal null carries no flag to honour, so the old file is erased
        // with the flag false.
        if (old == null)
        {
            EraseLegacy(neverAsk: false);
            return null;
        }

        // the one bit with no other home: honored before anything is erased
        if (old.NeverAskToSave)
            SetNeverAsk();
        if (string.IsNullOrEmpty(old.Username))
        {
            EraseLegacy(old.NeverAskToSave);
            return null;
        }

        string password = Decode(old.Password);
        if (string.IsNullOrEmpty(password))
        {
            // the name moves; there is nothing to log in with
            SetUsername(old.Server, old.Port, old.Username);
            EraseLegacy(old.NeverAskToSave);
            return null;
        }

        // A JSON null server becomes "", which NormalizeHost treats as an empty host.
        return new LegacyOnlineLogin { Server = old.Server ?? "", Port = old.Port, Username = old.Username, Password = password, NeverAskToSave = old.NeverAskToSave };
    }

    private static string Decode(string? stored)
    {
        if (string.IsNullOrEmpty(stored))
            return "";
        try { return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(stored)); }
        catch { return stored; } // not base64: an old plaintext write
    }

    /// <summary>Erase the password (keeping the flag, so migration runs once).</summary>
    public static void EraseLegacy(bool neverAsk)
    {
        string path = LegacyPath;
        // File.Delete does not throw for a missing file, so an already absent file returns here.
        // If the delete fails, the file is overwritten below with only the flag, so the password
        // is gone either way.
        try { File.Delete(path); if (!File.Exists(path)) return; } catch { }
        // This stub reads back with an empty Username, so the next PrepareLegacy erases it again
        // and returns no login. That is what keeps the migration to a single run.
        try { File.WriteAllText(path, $"{{\"NeverAskToSave\":{(neverAsk ? "true" : "false")}}}"); }
        catch { DebugLogger.Instance.LogWarning("ONLINE_PLAY", $"Could not erase the old saved login at {path}"); }
    }

    private sealed class LegacyFile
    {
        /// <summary>
        /// Defaults fill fields the old file left out. A file holding only a name is taken as a
        /// login for the configured server.
        /// </summary>
        public string Server { get; set; } = GameConfig.OnlineServerAddress;
        public int Port { get; set; } = GameConfig.OnlineServerPort;
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public bool NeverAskToSave { get; set; }
    }
}
